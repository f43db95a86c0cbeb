namespace SyreVik.Properties {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }


        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SyreVik.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string ApexErrorMessage {
            get {
                return ResourceManager.GetString("ApexErrorMessage", resourceCulture);
            }
        }
        
        internal static string DeadTimePageSubtitle {
            get {
                return ResourceManager.GetString("DeadTimePageSubtitle", resourceCulture);
            }
        }
        
        internal static string DeadTimePageTitle {
            get {
                return ResourceManager.GetString("DeadTimePageTitle", resourceCulture);
            }
        }

        internal static string DefaultIadbsParameters {
            get {
                return ResourceManager.GetString("DefaultIadbsParameters", resourceCulture);
            }
        }
        
        internal static string ErrorFormatForMissingDeltaMass {
            get {
                return ResourceManager.GetString("ErrorFormatForMissingDeltaMass", resourceCulture);
            }
        }
        
        internal static string ErrorFormatForParsingFailureOfDeltaMass {
            get {
                return ResourceManager.GetString("ErrorFormatForParsingFailureOfDeltaMass", resourceCulture);
            }
        }
        
        internal static string FailedToReadFolders {
            get {
                return ResourceManager.GetString("FailedToReadFolders", resourceCulture);
            }
        }
        
        internal static string FolderDoesNotExist {
            get {
                return ResourceManager.GetString("FolderDoesNotExist", resourceCulture);
            }
        }
        
        internal static string IonAccountingErrorMessage {
            get {
                return ResourceManager.GetString("IonAccountingErrorMessage", resourceCulture);
            }
        }
        
        internal static string IonAccountingSearch {
            get {
                return ResourceManager.GetString("IonAccountingSearch", resourceCulture);
            }
        }
        
        internal static string LockMassPageSubtitleAll {
            get {
                return ResourceManager.GetString("LockMassPageSubtitleAll", resourceCulture);
            }
        }

        internal static string LockMassPageSubtitleSome {
            get {
                return ResourceManager.GetString("LockMassPageSubtitleSome", resourceCulture);
            }
        }
        
        internal static string LockMassPageTitle {
            get {
                return ResourceManager.GetString("LockMassPageTitle", resourceCulture);
            }
        }
        
        internal static string MseElutionLimitsSelectionPageSubtitle {
            get {
                return ResourceManager.GetString("MseElutionLimitsSelectionPageSubtitle", resourceCulture);
            }
        }
        
        internal static string MseElutionLimitsSelectionPageTitle {
            get {
                return ResourceManager.GetString("MseElutionLimitsSelectionPageTitle", resourceCulture);
            }
        }
        
        internal static string MseElutionLimitsSelectionViewTitle {
            get {
                return ResourceManager.GetString("MseElutionLimitsSelectionViewTitle", resourceCulture);
            }
        }
        
        internal static string MseThresholdSelectionPageSubtitle {
            get {
                return ResourceManager.GetString("MseThresholdSelectionPageSubtitle", resourceCulture);
            }
        }
        
        internal static string MseThresholdSelectionPageTitle {
            get {
                return ResourceManager.GetString("MseThresholdSelectionPageTitle", resourceCulture);
            }
        }
        
        internal static string MseThresholdSelectionViewTitle {
            get {
                return ResourceManager.GetString("MseThresholdSelectionViewTitle", resourceCulture);
            }
        }
        
        internal static string MseWorkflowSelectionPageSubtitle {
            get {
                return ResourceManager.GetString("MseWorkflowSelectionPageSubtitle", resourceCulture);
            }
        }
        
        internal static string MseWorkflowSelectionPageTitle {
            get {
                return ResourceManager.GetString("MseWorkflowSelectionPageTitle", resourceCulture);
            }
        }
        
        internal static string NewReagentName {
            get {
                return ResourceManager.GetString("NewReagentName", resourceCulture);
            }
        }
        
        internal static string NonNegativeIntegerInvalidValueErrorFormat {
            get {
                return ResourceManager.GetString("NonNegativeIntegerInvalidValueErrorFormat", resourceCulture);
            }
        }
        
        internal static string PeptideErrorMessage {
            get {
                return ResourceManager.GetString("PeptideErrorMessage", resourceCulture);
            }
        }
        
        internal static string PositiveDoubleInvalidValueErrorFormat {
            get {
                return ResourceManager.GetString("PositiveDoubleInvalidValueErrorFormat", resourceCulture);
            }
        }
        
        internal static string PositiveIntegerInvalidValueErrorFormat {
            get {
                return ResourceManager.GetString("PositiveIntegerInvalidValueErrorFormat", resourceCulture);
            }
        }
        
        internal static string RangedIntegerInvalidValueErrorFormat {
            get {
                return ResourceManager.GetString("RangedIntegerInvalidValueErrorFormat", resourceCulture);
            }
        }
        
        internal static string SelectFoldersPageSubtitle {
            get {
                return ResourceManager.GetString("SelectFoldersPageSubtitle", resourceCulture);
            }
        }
        
        internal static string SelectFoldersPageTitle {
            get {
                return ResourceManager.GetString("SelectFoldersPageTitle", resourceCulture);
            }
        }
        
        internal static string SummaryPageSubtitle {
            get {
                return ResourceManager.GetString("SummaryPageSubtitle", resourceCulture);
            }
        }
        
        internal static string SummaryPageTitle {
            get {
                return ResourceManager.GetString("SummaryPageTitle", resourceCulture);
            }
        }
        
        internal static string UnableToOpenTalrelorFolderReader {
            get {
                return ResourceManager.GetString("UnableToOpenTalrelorFolderReader", resourceCulture);
            }
        }
        
        internal static string ValidatedDoubleParsingFailureErrorFormat {
            get {
                return ResourceManager.GetString("ValidatedDoubleParsingFailureErrorFormat", resourceCulture);
            }
        }
        
        internal static string ValidatedIntegerParsingFailureErrorFormat {
            get {
                return ResourceManager.GetString("ValidatedIntegerParsingFailureErrorFormat", resourceCulture);
            }
        }
        
        internal static string ValidatedNumberMissingValueErrorFormat {
            get {
                return ResourceManager.GetString("ValidatedNumberMissingValueErrorFormat", resourceCulture);
            }
        }
        
        internal static string ValidatedNumberParsingFailureErrorFormat {
            get {
                return ResourceManager.GetString("ValidatedNumberParsingFailureErrorFormat", resourceCulture);
            }
        }
        
        internal static string ValidatedNumberViewHint {
            get {
                return ResourceManager.GetString("ValidatedNumberViewHint", resourceCulture);
            }
        }
        
        internal static string TalrelorRawFolderExtension {
            get {
                return ResourceManager.GetString("TalrelorRawFolderExtension", resourceCulture);
            }
        }
    }
}
