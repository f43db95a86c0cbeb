/*
 * Source of the default post-translational modifications, created on request.
 */
using System.Collections.Generic;

namespace SyreVik
{
    public interface IKnowDefaultPostTranslationalModifications
    {
        IEnumerable<PostTranslationalModification> CreateDefaultModifications();
    }
}
