/*
 * Holds the default and user-defined modification sources beside one observable collection of
 * modifications that views can bind to. Update takes edited view models, and Cancel takes nothing.
 */
using System.Collections.Generic;
using Nonlinear.Atlanta.MVVM;

namespace SyreVik
{
    public interface IManageAllPostTranslationalModifications
    {
        IKnowDefaultPostTranslationalModifications DefaultModifications { get; }
        IManageUserDefinedPostTranslationalModifications UserDefinedModifications { get; }
        ExtendedObservableCollection<PostTranslationalModification> Modifications { get; }

        void Update(IEnumerable<PostTranslationalModificationViewModel> modifications);
        void Cancel();
    }
}
