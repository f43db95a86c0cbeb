namespace DalroVoService.Properties
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resource
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new global::System.Resources.ResourceManager("DalroVoService.Properties.Resource", typeof(Resource).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static string CalibrationDataCouldNotBeModelled
        {
            get { return ResourceManager.GetString("CalibrationDataCouldNotBeModelled", resourceCulture); }
        }

        internal static string CalibrationFileContainsANonNumericValue
        {
            get { return ResourceManager.GetString("CalibrationFileContainsANonNumericValue", resourceCulture); }
        }

        internal static string CollisionCrossSectionCalculatorFailureReason
        {
            get { return ResourceManager.GetString("CollisionCrossSectionCalculatorFailureReason", resourceCulture); }
        }

        internal static string CrossSectionAreaCalibrationExists
        {
            get { return ResourceManager.GetString("CrossSectionAreaCalibrationExists", resourceCulture); }
        }

        internal static string DacServerExceptionMessageForAnyOtherStatusCode
        {
            get { return ResourceManager.GetString("DacServerExceptionMessageForAnyOtherStatusCode", resourceCulture); }
        }

        internal static string DacServerExceptionMessageForStatusCode7D1
        {
            get { return ResourceManager.GetString("DacServerExceptionMessageForStatusCode7D1", resourceCulture); }
        }

        internal static string NoDriftTimeValuesWereSupplied
        {
            get { return ResourceManager.GetString("NoDriftTimeValuesWereSupplied", resourceCulture); }
        }

        internal static string NotEnoughTimeCrossSectionValues
        {
            get { return ResourceManager.GetString("NotEnoughTimeCrossSectionValues", resourceCulture); }
        }

        internal static string TheDriftCalibrationHasAnIncorectNumberOfCollisionCrossSections
        {
            get { return ResourceManager.GetString("TheDriftCalibrationHasAnIncorectNumberOfCollisionCrossSections", resourceCulture); }
        }
    }
}
