namespace Nonlinear.Darlington.Parser
{
    /// <summary>
    /// A compound's id and the name of the data field it was read from.
    /// </summary>
    public class CompoundIdentifier
    {
        public CompoundIdentifier(string value, string fieldName)
        {
            Value = value;
            FieldName = fieldName;
        }

        public string Value { get; private set; }

        public string FieldName { get; private set; }
    }
}
