/*
 * Builds an ion accounting search setup from threshold parameters: the FASTA path, parsing rules
 * and digest reagent come from the input, while cleavages, fragment, peptide and protein minimums,
 * tolerances, protein mass limit and false discovery rate are fixed.
 */
using System.Collections.Generic;
using System.Linq;
using Nonlinear.Rothbury.Core;

namespace SyreVik
{
    internal class IonAccountingParamsFactory : IIonAccountingParamsFactory
    {
        public IIonAccountingParameters CreateIaParamsFromThresholdParams(ApexThresholdParameters parameters)
        {
            // The database takes the file's name as its name and the file's full path as its
            // location.
            var fastaFile = new DiskFileInfo(parameters.FastaFile);
            // The default modification list is materialised once; Modifications below keeps only
            // the entries named exactly "Carbamidomethyl C" or "Oxidation M", and is empty if
            // neither name matches.
            IEnumerable<PostTranslationalModification> modifications = new DefaultPostTranslationalModifications().CreateDefaultModifications().ToList();

            return new IonAccountingParameters
            {
                Database = new FastaDatabase(fastaFile.Name, parameters.FastaParsingRules, fastaFile.FullName, false),
                MaxMissedCleavages = 1,
                DigestReagent = parameters.DigestReagent,
                Modifications = modifications.Where(modification => modification.Name == "Carbamidomethyl C" || modification.Name == "Oxidation M"),
                MinimumFragmentsPerPeptide = 1,
                MinimumFragmentsPerProtein = 3,
                MinimumPeptidesPerProtein = 1,
                FragmentIonMassTolerance = -1,
                PeptideMassTolerance = -1,
                MaximumProteinMass = 250,
                MaximumProteinMassUnit = MassUnit.KiloDalton,
                FalseDiscoveryRate = 4
            };
        }
    }
}
