/*
 * Creates the runners for the native MSE processing and identification tools and the threshold
 * automation workflow, pointing each at a tool folder under the assembly's directory. When the
 * rollback feature switch is on, both tool folders move under a "rollback" subfolder. The switch
 * is read again on every access of the folder properties, so each runner gets the folder that
 * matches the switch at the moment it is created. Relative FASTA database names resolve inside the
 * identification folder, and rooted paths are used as given.
 */
using System.ComponentModel.Composition;
using System.Reactive.Concurrency;
using MsmsImportExport;
using Nonlinear.Atlanta.Extensions;
using Nonlinear.Lcms.Search;
using Nonlinear.Rothbury.Core;

namespace SyreVik
{
   [Export(typeof (IMseToolRunnerFactory))]
   public class MseToolRunnerFactory : IMseToolRunnerFactory
   {
      private IFeatureSwitches FeatureSwitches { get;  }
      private IEnvironment Environment { get; }
      private IDirectoryInfo AssemblyFolder { get; }

      /// <summary>
      /// With the switch on this resolves to assembly folder/rollback/Processing, otherwise to
      /// assembly folder/Processing; the identification folder below follows the same rule.
      /// </summary>
      public IDirectoryInfo TalrelorProcessingFolder => this.FeatureSwitches.PlgsRollbackEnabled 
                                                      ? AssemblyFolder.CreateChildDirectoryInfo("rollback").CreateChildDirectoryInfo("Processing")
                                                      : AssemblyFolder.CreateChildDirectoryInfo("Processing");
      
      public IDirectoryInfo TalrelorIdentificationFolder => this.FeatureSwitches.PlgsRollbackEnabled 
                                                      ? AssemblyFolder.CreateChildDirectoryInfo("rollback").CreateChildDirectoryInfo("Identification")
                                                      : AssemblyFolder.CreateChildDirectoryInfo("Identification");

      [ImportingConstructor]
      public MseToolRunnerFactory(IAssemblyInfo assemblyInfo, IEnvironment environment, IFeatureSwitches featureSwitches)
      {
         this.FeatureSwitches = featureSwitches;
         Environment = environment;
         AssemblyFolder = assemblyInfo.Directory;
      }

      public IIonAccountingRunner CreateIonAccountingRunner(IProcessRunner processRunner)
      {
         return new IonAccountingRunner(TalrelorIdentificationFolder, processRunner);
      }

      public IPeptide3DRunner CreatePeptide3DRunner(IProcessRunner processRunner)
      {
         return new Peptide3DRunner(TalrelorProcessingFolder, processRunner);
      }

      public IApex3DRunner CreateApex3DRunner(IProcessRunner processRunner)
      {
          return new Apex3DRunner(Environment, TalrelorProcessingFolder, processRunner, FeatureSwitches);
      }

      public IFileInfo IonAccountingFastaProteinDatabaseFile(string fileName)
      {
         // Only rootedness is tested, so "db.fasta" and "sub/db.fasta" both resolve under the
         // identification folder, while "C:\data\db.fasta" is used as given.
         if(!System.IO.Path.IsPathRooted(fileName))
         {
            // Filename is relative, make sure it's within the folder where we extracted the native tool files.
            return TalrelorIdentificationFolder.CreateChildFileInfo(fileName);
         }
         IFileInfo absolutePath = new DiskFileInfo(fileName);
         return absolutePath;
      }

      public IThresholdAutomationWorkflow CreateThresholdAutomationWorkflow(ICancellableProcessRunnerFactory processRunner, string sampleName, IDirectoryInfo analysisFolder)
      {
         MseDataProcessingFiles dataProcessingFiles = new MseDataProcessingFiles(
            GetOutputFolderForThresholdAutomation(analysisFolder, sampleName),
            sampleName);
         // The factory passes itself to the workflow along with a new ion accounting parameter
         // factory.
         return new ThresholdAutomationWorkflow(processRunner, this, new IonAccountingParamsFactory(), dataProcessingFiles);
      }

      public ISelect3DRunner CreateSelect3DRunner()
      {
         return new Select3DRunner();
      }

      private static IDirectoryInfo GetOutputFolderForThresholdAutomation(IDirectoryInfo directoryInfo, string sampleName)
      {
         // A null or empty sample name yields a null output folder, which goes into
         // MseDataProcessingFiles unchanged; sample "S1" gives the child folder "S1.ta" of the
         // analysis folder.
         return sampleName.IsNullOrEmpty() ? null : directoryInfo.CreateChildDirectoryInfo(sampleName + ".ta");
      }
   }
}
