// The goods business-logic namespace: src imports it (CPortDoc.cs) but uses no type from it.
namespace Solvorio.Good.bll
{
}
