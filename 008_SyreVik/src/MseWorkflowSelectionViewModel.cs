/*
 * Holds the choice to run the MSE workflow and whether to warn that no approved GPU was found,
 * raising ReactiveUI change notifications so bound controls update.
 */
using ReactiveUI;

namespace SyreVik
{
    public class MseWorkflowSelectionViewModel : ReactiveObject
    {
        public void SetDefaultThresholds(bool runningFromIdentificationPage)
        {
            var hasGpu = new GpuFinder().HasApprovedGpu();

            // Always have to run this page if we're running it from Identification.
            PerformMseWorkflow = runningFromIdentificationPage || hasGpu;

            // Show warning if running from analysis only and no GPU.
            ShowGpuWarning = !runningFromIdentificationPage && !hasGpu;
        }

        private bool performMseWorkflow;
        public bool PerformMseWorkflow
        {
            get { return performMseWorkflow; }
            set { this.RaiseAndSetIfChanged(ref performMseWorkflow, value); }
        }

        private bool showGpuWarning;
        public bool ShowGpuWarning
        {
            get { return showGpuWarning; }
            set { this.RaiseAndSetIfChanged(ref showGpuWarning, value); }
        }

        /// <summary>
        /// Ignores both arguments and always applies the identification-page defaults, so
        /// PerformMseWorkflow becomes true and the warning is hidden.
        /// </summary>
        public void SetInitialValues(ApexParameters parameters, bool foldersHaveDriftTime)
        {
            SetDefaultThresholds(true);
        }

        /// <summary>
        /// Only PerformMseWorkflow is carried into the result.
        /// </summary>
        public ApexParameters GetValues()
        {
            return new ApexParameters
            {
                PerformMseWorkflow = performMseWorkflow
            };
        }
    }
}
