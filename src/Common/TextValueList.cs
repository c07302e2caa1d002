/*
 * A plain list of text–value pairs for filling lists.
 */
using System.Collections.Generic;

namespace Solvorio.Common
{
    public class TextValueList : List<TextValue>
    {
    }
}
