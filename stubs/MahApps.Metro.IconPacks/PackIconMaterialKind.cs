// Stand-in for MahApps.Metro.IconPacks (PackIconMaterialKind): the names of the Material icons the
// program asks for. None is the value of an unset icon.
namespace MahApps.Metro.IconPacks
{
    public enum PackIconMaterialKind
    {
        None = 0,
        Delete,
        MusicBoxOff,
        TrayArrowUp
    }
}
