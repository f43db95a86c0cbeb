using System.Configuration;

namespace SyreVik.Properties
{
    /// <summary>
    /// The user's import and MGF export choices, kept between sessions.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default => defaultInstance;

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool UseLockmassCorrection
        {
            get { return (bool)this[nameof(UseLockmassCorrection)]; }
            set { this[nameof(UseLockmassCorrection)] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("556.2771")]
        public decimal LockMassValue
        {
            get { return (decimal)this[nameof(LockMassValue)]; }
            set { this[nameof(LockMassValue)] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("556.2771")]
        public decimal PositivePolarityLockMassValue
        {
            get { return (decimal)this[nameof(PositivePolarityLockMassValue)]; }
            set { this[nameof(PositivePolarityLockMassValue)] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("554.2615")]
        public decimal NegativePolarityLockMassValue
        {
            get { return (decimal)this[nameof(NegativePolarityLockMassValue)]; }
            set { this[nameof(NegativePolarityLockMassValue)] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ApplyDeadTimeCorrection
        {
            get { return (bool)this[nameof(ApplyDeadTimeCorrection)]; }
            set { this[nameof(ApplyDeadTimeCorrection)] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public decimal Lteff
        {
            get { return (decimal)this[nameof(Lteff)]; }
            set { this[nameof(Lteff)] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public decimal Veff
        {
            get { return (decimal)this[nameof(Veff)]; }
            set { this[nameof(Veff)] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public decimal Resolution
        {
            get { return (decimal)this[nameof(Resolution)]; }
            set { this[nameof(Resolution)] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string TalrelorFolderLastLocation
        {
            get { return (string)this[nameof(TalrelorFolderLastLocation)]; }
            set { this[nameof(TalrelorFolderLastLocation)] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool Peptide3DMgfExportMaxRunsEnabled
        {
            get { return (bool)this[nameof(Peptide3DMgfExportMaxRunsEnabled)]; }
            set { this[nameof(Peptide3DMgfExportMaxRunsEnabled)] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("5")]
        public int Peptide3DMgfExportMaxRunsValue
        {
            get { return (int)this[nameof(Peptide3DMgfExportMaxRunsValue)]; }
            set { this[nameof(Peptide3DMgfExportMaxRunsValue)] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool Peptide3DMgfExportMaxFragmentsEnabled
        {
            get { return (bool)this[nameof(Peptide3DMgfExportMaxFragmentsEnabled)]; }
            set { this[nameof(Peptide3DMgfExportMaxFragmentsEnabled)] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("100")]
        public int Peptide3DMgfExportMaxFragmentsValue
        {
            get { return (int)this[nameof(Peptide3DMgfExportMaxFragmentsValue)]; }
            set { this[nameof(Peptide3DMgfExportMaxFragmentsValue)] = value; }
        }
    }
}
