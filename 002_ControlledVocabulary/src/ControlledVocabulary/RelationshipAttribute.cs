/*
 * Records one named link from an enum term to an accession in another namespace. A single field
 * can carry several of these.
 */
using System;

namespace ControlledVocabulary
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class RelationshipAttribute : Attribute
    {
        public string Relationship { get; }

        public string Namespace { get; }

        public int Accession { get; }

        public RelationshipAttribute(string relationship, string ns, int accession)
        {
            Relationship = relationship;
            Namespace = ns;
            Accession = accession;
        }

        /// <summary>
        /// Returning the instance instead of the default attribute type keeps several relationships
        /// on one field distinct wherever attributes are grouped by TypeId.
        /// </summary>
        public override object TypeId => this; 
    }
}
