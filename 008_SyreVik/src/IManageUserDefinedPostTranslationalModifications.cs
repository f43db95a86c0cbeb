/*
 * Saves and loads user-defined modifications as view models rather than model objects.
 */
using System.Collections.Generic;

namespace SyreVik
{
    public interface IManageUserDefinedPostTranslationalModifications
    {
        void Save(IEnumerable<PostTranslationalModificationViewModel> modifications);
        IEnumerable<PostTranslationalModificationViewModel> Load();
    }
}
