/*
 * Holds optional raw-data reader settings and turns them into ImportWizardParameters. Values
 * arrive through the properties or from loosely typed key/value pairs, and values that cannot be
 * converted are ignored. GetParameters copies only settings that have a value, so unset ones keep
 * the wizard's defaults. Null in any nullable property means not set.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Nonlinear.RawDataReader.Interfaces;

namespace SyreVik
{
    public class ReaderParameters
    {
        public ReaderParameters()
        {
            ApplyDeadTimeCorrection = null;
            UseLockMassCalibration = null;
            LockMassValue = null;
            EffectiveTubeLength = null;
            EffectiveVoltage = null;
            Resolution = null;
        }

        /// <summary>
        /// Polarity is not nullable and is not read by PopulateFromKeyValuePairs, so it always
        /// reaches the wizard through its constructor.
        /// </summary>
        public Polarity Polarity { get; set; }
        public bool? ApplyDeadTimeCorrection { get; set; }
        public bool? UseLockMassCalibration { get; set; }
        public decimal? LockMassValue { get; set; }
        public decimal? Resolution { get; set; }
        public decimal? EffectiveTubeLength { get; set; }
        public decimal? EffectiveVoltage { get; set; }

        /// <summary>
        /// The expression must be a direct property access such as x =&gt; x.Resolution; any other
        /// shape makes the casts throw InvalidCastException. Example: Resolution 2.5 gives
        /// "Resolution: 2.5" formatted with the current culture, so the decimal separator can
        /// differ; an unset value gives null.
        /// </summary>
        public string GetPropertyString<T>(Expression<System.Func<ReaderParameters, T?>> property) where T : struct
        {
            var body = (MemberExpression)property.Body;
            var info = (PropertyInfo)body.Member;
#pragma warning disable AvoidBoxingRule // AvoidBoxingRule - Ignoring boxing issues as this is UI code
            object val = info.GetValue(this, null);
#pragma warning restore AvoidBoxingRule // AvoidBoxingRule
            if (val != null)
            {
                return string.Format(CultureInfo.CurrentCulture, "{0}: {1}", info.Name, val);
            }

            return null;
        }

        /// <summary>
        /// Reflection sets the target property only when value has a value, so a null leaves
        /// whatever ImportWizardParameters already holds.
        /// </summary>
        private static void SetParameter<T>(ImportWizardParameters parameters, Expression<System.Func<ImportWizardParameters, T>> property, T? value) where T : struct
        {
            if (value != null)
            {
                var body = (MemberExpression)property.Body;
                var info = (PropertyInfo)body.Member;
                info.SetValue(parameters, value.Value, null);
            }
        }

        public ImportWizardParameters GetParameters(IEnumerable<string> paths)
        {
            var parameters = new ImportWizardParameters(Polarity, null)
            {
                SelectedFolders = paths.Select(path => new DirectoryInfo(path))
            };

            SetParameter(parameters, x => x.ApplyDeadTimeCorrection, ApplyDeadTimeCorrection);
            SetParameter(parameters, x => x.UseLockMassCalibration, UseLockMassCalibration);
            SetParameter(parameters, x => x.LockMassValue, LockMassValue);
            SetParameter(parameters, x => x.Resolution, Resolution);
            // The effective tube length and voltage map onto the wizard's Lteff and Veff.
            SetParameter(parameters, x => x.Lteff, EffectiveTubeLength);
            SetParameter(parameters, x => x.Veff, EffectiveVoltage);
            return parameters;
        }

        /// <summary>
        /// Keys match property names ignoring case, and unknown keys are skipped. A value that
        /// cannot be converted keeps the current setting, and a later duplicate key overwrites an
        /// earlier one. Example: ("resolution", "20000") sets Resolution to 20000, while
        /// ("Resolution", "abc") leaves it unchanged.
        /// </summary>
        public void PopulateFromKeyValuePairs(IEnumerable<KeyValuePair<string, object>> parameters)
        {
            foreach (var kvp in parameters)
            {
                bool? boolValue;
                decimal? decimalValue;
                if (nameof(ApplyDeadTimeCorrection).Equals(kvp.Key, System.StringComparison.OrdinalIgnoreCase))
                {
                    boolValue = TryConvertToBoolean(kvp.Value);
                    ApplyDeadTimeCorrection = boolValue ?? ApplyDeadTimeCorrection;
                } else if (nameof(UseLockMassCalibration).Equals(kvp.Key, System.StringComparison.OrdinalIgnoreCase))
                {
                    boolValue = TryConvertToBoolean(kvp.Value);
                    UseLockMassCalibration = boolValue ?? UseLockMassCalibration;
                } else if (nameof(LockMassValue).Equals(kvp.Key, System.StringComparison.OrdinalIgnoreCase))
                {
                    decimalValue = TryConvertToDecimal(kvp.Value);
                    LockMassValue = decimalValue ?? LockMassValue;
                } else if (nameof(Resolution).Equals(kvp.Key, System.StringComparison.OrdinalIgnoreCase))
                {
                    decimalValue = TryConvertToDecimal(kvp.Value);
                    Resolution = decimalValue ?? Resolution;
                } else if (nameof(EffectiveTubeLength).Equals(kvp.Key, System.StringComparison.OrdinalIgnoreCase))
                {
                    decimalValue = TryConvertToDecimal(kvp.Value);
                    EffectiveTubeLength = decimalValue ?? EffectiveTubeLength;
                } else if (nameof(EffectiveVoltage).Equals(kvp.Key, System.StringComparison.OrdinalIgnoreCase))
                {
                    decimalValue = TryConvertToDecimal(kvp.Value);
                    EffectiveVoltage = decimalValue ?? EffectiveVoltage;
                }
            }
        }

        private static bool? TryConvertToBoolean(object value)
        {
            try
            {
                // Accepts strings such as "True" or "false" and numbers, where non-zero is true.
                // Convert.ToBoolean returns false for a null value rather than throwing, so a null
                // entry sets false.
                return System.Convert.ToBoolean(value, CultureInfo.InvariantCulture);
            }
            catch (System.FormatException)
            {
                // Use default value.
            }
            catch (System.InvalidCastException)
            {
                // Use default value.
            }

            return null;
        }

        private static decimal? TryConvertToDecimal(object value)
        {
            try
            {
                // Convert.ToDecimal returns 0 for null; a value beyond the decimal range, such as
                // the double 1e30, raises OverflowException and yields null.
                return System.Convert.ToDecimal(value, CultureInfo.InvariantCulture);
            }
            catch (System.OverflowException)
            {
                // Use default value.
            }
            catch (System.FormatException)
            {
                // Use default value.
            }
            catch(System.InvalidCastException)
            {
                // Use default value.
            }

            return null;
        }
    }
}
