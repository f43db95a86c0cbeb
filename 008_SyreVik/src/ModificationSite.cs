namespace SyreVik
{
    public enum ModificationSite
    {
        SideChain,
        NTerm,
        CTerm
    }
}
