namespace DalroVoService
{
    public enum FunctionType
    {
        Unknown,
        Ms,
        Msms,
        LockMass
    }
}
