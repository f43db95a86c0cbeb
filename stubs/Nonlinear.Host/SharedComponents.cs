// Stand-in for the maker's shared source Extensions.SharedComponents, which is not here: the text
// store, the feature-switch lookup, the help link and the progress contract that the plug-in (008)
// uses.
using System.Configuration;
using System.IO;
using System.Windows.Input;
using Nonlinear.Rothbury.Core;

namespace Extensions.SharedComponents
{
    public interface IStoreText
    {
        string Load();
        void Save(string text);
    }

    /// <summary>
    /// Keeps the text in one file; a missing file loads as null.
    /// </summary>
    public class TextFile : IStoreText
    {
        private readonly IFileInfo file;

        public TextFile(IFileInfo file)
        {
            this.file = file;
        }

        public string Load()
        {
            file.Refresh();
            if (!file.Exists)
            {
                return null;
            }
            using (var reader = file.OpenText())
            {
                return reader.ReadToEnd();
            }
        }

        public void Save(string text)
        {
            using (var writer = new StreamWriter(file.Open(FileMode.Create, FileAccess.Write, FileShare.None)))
            {
                writer.Write(text);
            }
        }
    }

    /// <summary>
    /// A task with no known end, shown with its message until it finishes or is cancelled.
    /// </summary>
    public interface IEverlastingProgressViewModel
    {
        string Message { get; }
        ICommand CancelCommand { get; }
    }

    public static class AppConfigHelper
    {
        /// <summary>
        /// A feature is on when the application's config has an appSettings entry with this key and
        /// the value true.
        /// </summary>
        public static bool IsFeatureEnabledInAppConfig(string key)
        {
            bool enabled;
            return bool.TryParse(ConfigurationManager.AppSettings[key], out enabled) && enabled;
        }
    }

    /// <summary>
    /// The host's help pages are not here, so opening one does nothing.
    /// </summary>
    public static class WebLink
    {
        public static void OpenFaq(string topic)
        {
        }
    }
}
