/*
 * Links an ApexParameters object to two child view models: SetInitialValues stores the object and
 * seeds both children, and GetUpdatedApexParameters later swaps in the children's threshold and
 * elution values. Both child properties must be set and SetInitialValues must run before
 * GetUpdatedApexParameters.
 */
namespace SyreVik
{
    public class ChangeApex3DParametersViewModel
    {
        private ApexParameters ApexParameters { get; set; }
        public MseThresholdSelectionViewModel MseThresholdSelectionViewModel { get; set; }
        public MseElutionLimitsSelectionViewModel MseElutionLimitsSelectionViewModel { get; set; }

        public void SetInitialValues(ApexParameters parameters, bool withDriftTime)
        {
            ApexParameters = parameters;
            MseThresholdSelectionViewModel.SetInitialValues(parameters, withDriftTime);
            MseElutionLimitsSelectionViewModel.SetInitialValues(parameters);
        }

        /// <summary>
        /// Changes and returns the very instance given to SetInitialValues, so the caller's
        /// original object is updated as well.
        /// </summary>
        public ApexParameters GetUpdatedApexParameters()
        {
            ApexParameters.ThresholdParameters = MseThresholdSelectionViewModel.GetValues();
            ApexParameters.ElutionParameters = MseElutionLimitsSelectionViewModel.GetValues();

            return ApexParameters;
        }
    }
}
