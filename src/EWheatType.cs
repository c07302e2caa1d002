/*
 * Six separate wheat classification axes, each its own enum; only EWheatType1 has a zero UnKnown
 * member. EMixedWheatType pairs UnKnown (0) with the values 32, 512 and 1024.
 */
using Solvorio.Common;

namespace Solvorio.Flour
{
    public enum EWheatType1
    {
        UnKnown =0,
        DAKHELI = 1,
        KHAREJI = 2
    }
    public enum EWheatType2
    {
        NARM = 1,
        SAKHT = 2,
        DEROUM = 4
    }
    public enum EWheatType3
    {
        ARDI = 1,
        SHISHEIE = 2
    }
    
    public enum EWheatType4
    {
        GHERMEZ = 1,
        SEFID = 2
    }
    public enum EWheatType5
    {
        BAHAREH = 1,
        PAEEZEH = 2
    }
    public enum EWheatType6
    {
        ABI = 1,
        DEYM = 2
    }

    public enum EMixedWheatType
    {
        UnKnown = 0,
        Derum = 32,
        Sefid = 1024,
        Ghermez = 512
    }
}
