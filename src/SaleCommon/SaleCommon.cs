namespace Solvorio.SaleCommon
{
}
