/*
 * Uses reflection on enum fields and types to turn a term's value into its text name, its
 * formatted accession, or its relationships. Each lookup finds the field through the value's
 * member name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

namespace ControlledVocabulary
{
    public static class Extensions
    {
        /// <summary>
        /// A value that names no declared field makes GetField return null, so the call throws. A
        /// field without CvName yields its own identifier.
        /// </summary>
        public static string ToCvName(this Enum accession)
        {
            CvNameAttribute[] attributes = (CvNameAttribute[]) accession
                .GetType()
                .GetField(accession.ToString())
                .GetCustomAttributes(typeof (CvNameAttribute), false);

            return attributes.Any() 
                ? attributes[0].Name 
                : accession.ToString();
        }

        /// <summary>
        /// The format comes from the argument, then the enum's VocabularyAttribute.Format, then D7,
        /// which pads to seven digits so that 3 becomes 0000003. The value is converted through
        /// Int32.
        /// </summary>
        public static string ToAccessionString(this Enum accession, string format = null)
        {
            format = format 
                ?? VocabularyAttribute.Get(accession.GetType())?.Format 
                ?? @"D7";

            return Convert.ToInt32(accession).ToString(format, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Matching is case-insensitive and deferred until enumeration. Because
        /// RelationshipAttribute allows multiples, one relation name can give several results.
        /// </summary>
        public static IEnumerable<RelationshipAttribute> GetRelation(this Enum accession, string relation)
        {
            return accession
                .GetType()
                .GetField(accession.ToString())
                .GetCustomAttributes(typeof(RelationshipAttribute), false)
                .OfType<RelationshipAttribute>()
                .Where(r => string.Equals(r.Relationship, relation, StringComparison.OrdinalIgnoreCase));
        }
    }
}
