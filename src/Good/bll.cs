// The goods business-logic namespace: src imports it (CPortPermitBrief.cs) but uses no type from it.
namespace Solvorio.Good.bll
{
}
