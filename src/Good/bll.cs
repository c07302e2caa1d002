// The goods business-logic namespace: CPortPermitBrief.cs imports it but uses no type from it.
namespace Solvorio.Good.bll
{
}
