/*
 * Orders of name, key and tempo parts in generated file names.
 */
namespace IxleLia.Services
{
    public enum FileNameFormat
    {
        Name_Key,
        Name_Key_Tempo,
        Key_Name,
        Key_Tempo_Name,
        Tempo_Key_Name
    }
}
