/*
 * Wraps a value and records whether it was ever assigned: any set of Value, even to the type's
 * default, makes IsSet true for good.
 */
namespace SyreVik
{
    public class DeadTimeCorrectionParameter<T>
    {
        private T parameterValue;

        public bool IsSet { get; private set; }

        public T Value
        {
            get
            {
                return parameterValue;
            }

            set
            {
                IsSet = true;
                parameterValue = value;
            }
        }
    }
}
