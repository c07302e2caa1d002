namespace Solvorio.Common
{
    /// <summary>
    /// A text shown in a list with the value it stands for.
    /// </summary>
    public class TextValue
    {
        public TextValue()
        {
        }

        public TextValue(string xText, object xValue)
        {
            Text = xText;
            Value = xValue;
        }

        public string Text { get; set; }
        public object Value { get; set; }

        public override string ToString()
        {
            return Text;
        }
    }
}
