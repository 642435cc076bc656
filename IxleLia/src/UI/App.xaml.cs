namespace IxleLia.UI
{
}
