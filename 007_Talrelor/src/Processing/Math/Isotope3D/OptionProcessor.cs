/*
 * Binds command-line options to fields and properties marked with OptionAttribute on a set of
 * objects, then parses, checks and reports them. The constructor finds the bindings through
 * reflection and applies their defaults. ParseCommandLine matches argument keys to bindings
 * without regard to case, checks argument counts, and hands values to each binding. It records
 * missing, unrecognized and help arguments as it goes. ValidateOptions must run afterwards to turn
 * those records into messages in ErrorStream and a false IsValid. WriteHelp and OutputParameters
 * print the usage text and the current values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using Talrelor.IADBs;
using Talrelor.Processing.Math.Models;
using System.Text;
using System.Windows.Forms;

namespace Talrelor.Processing.Math.Isotope3D
{
  internal class OptionProcessor
  {
    #region Member Variables

    List<object> _objects;
    /// <summary>
    /// Set when -Help or -? is seen; ValidateOptions then marks the processor invalid without
    /// writing any errors.
    /// </summary>
    bool _bHelp = false;
    List<OptionBinding> _options = new List<OptionBinding>();
    List<string> _missingArgs = new List<string>();
    List<string> _unrecognizedArgs = new List<string>();
    /// <summary>
    /// Only ever cleared, by count errors, by ParseAndSet or by ValidateOptions, and never set back
    /// to true.
    /// </summary>
    bool _isValid = true;
    StringBuilder _errorStream = new StringBuilder();

    #endregion

    #region Public Methods / Constructors

    public bool IsValid
    {
      get { return _isValid; }
    }

    public StringBuilder ErrorStream
    {
      get { return _errorStream; }
    }

    public OptionProcessor(List<object> parameterObjects)
    {
      _objects = parameterObjects;

      // Find all objects tagged with a UserOption attribute
      foreach (var obj in parameterObjects)
      {
        Type t = obj.GetType();
        {
          // Each public or non-public instance field is paired with each of its attributes, and
          // pairs whose attribute is not an OptionAttribute are dropped as null.
          var op = from f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                   from att in f.GetCustomAttributes()
                   select new { f, att };
          var ops_att = from a in op
                        select new { a.f, att = a.att as OptionAttribute };

          var ops = ops_att.Where(a => a.att != null).Select(
            a => new OptionBinding { Attribute = a.att, Instance = obj, Field = a.f });

          _options.AddRange(ops);
        }

        {
          // The same search runs over properties, so one object can contribute bindings of both
          // kinds.
          var op = from p in t.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                   from att in p.GetCustomAttributes()
                   select new { p, att };
          var ops_att = from a in op
                        select new { a.p, att = a.att as OptionAttribute };

          var ops = ops_att.Where(a => a.att != null).Select(
            a => new OptionBinding { Attribute = a.att, Instance = obj, Property = a.p });

          _options.AddRange(ops);
        }
      }
      // Defaults are applied once, before any parsing, so options absent from the command line
      // keep these values.
      foreach(var option in _options)
      {
        option.SetDefault();
      }
    }

    public void ParseCommandLine(Dictionary<string, List<string>> argMap, bool isOverride)
    {
      // Options with no Option name (title-only entries) take no part in matching. ToDictionary
      // throws if two option names differ only in case.
      var optionMap = _options.Where(o => o.Attribute.Option !=  null).ToDictionary(o => o.Attribute.Option.ToLower());
      // Array-typed options also act as prefixes for keys that have no exact match.
      var wildCardOptions = optionMap.Values.Where(o => (o.Field != null && o.Field.FieldType.IsArray) || (o.Property != null && o.Property.PropertyType.IsArray)).ToList();

      // Now walk the command-line args and match
      // them up with options
      if (!isOverride)
      {
        // Make sure the required ones are there
        var requiredOptions = optionMap.Values.Where(o => o.Attribute.IsRequired);
        // Required options are grouped by the hash of their field, so several options bound to one
        // field count as satisfied when any one of them is given. A required option bound to a
        // property is grouped by the hash of its property instead.
        var requiredQuery = requiredOptions.GroupBy(o => o.Field != null ? o.Field.GetHashCode() : o.Property.GetHashCode());

        // This check runs only when isOverride is false, and treats each group as satisfied if any
        // of its options appears.
        foreach (var rqg in requiredQuery)
        {
          bool bFoundIt = false;
          foreach (var opt in rqg)
          {
            // The key is looked up as declared, without the lower-casing used for matching below.
            if (argMap.ContainsKey(opt.Attribute.Option))
            {
              bFoundIt = true;
            }
          }
          if (!bFoundIt)
          {
            _missingArgs.Add(rqg.First().Attribute.Option);
            // Stops at the first unsatisfied group, so each call records at most one missing
            // option.
            break;
          }
        }
      }

      foreach (var arg in argMap)
      {
        var kvp = arg;
        var key = kvp.Key.ToLower();
        OptionBinding outVal = null;
        // The exact match uses the lower-cased key; on a miss outVal stays null.
        optionMap.TryGetValue(key, out outVal);
        if (outVal == null)
        {
          // Maybe its a wild card expansion...
          foreach (var opt in wildCardOptions)
          {
            // The first array option in declaration order whose name is a prefix wins; for
            // example, "-in" would claim the key "-input2".
            if (key.StartsWith(opt.Attribute.Option.ToLower()))
            {
              outVal = opt;
              break;
            }
          }
        }

        if (outVal != null)
        {
          // Here Count exceeds MaxArgs, so the list is not empty and Aggregate has something to
          // join.
          if (outVal.Attribute.MaxArgs < kvp.Value.Count)
          {
            _errorStream.AppendLine(string.Format("Too many arguments for option: {0} {1}", kvp.Key, kvp.Value.Aggregate((i, j) => i + " " + j)));
            _isValid = false;
          }
          else if (outVal.Attribute.MinArgs > kvp.Value.Count)
          {
            _isValid = false;
            if (outVal.Attribute.MinArgs == 0 && outVal.Attribute.MaxArgs == 0)
            {
              _errorStream.AppendLine(string.Format("No arguments expected for option: {0}", kvp.Key));
            }
            else
            {
              // This branch is reached only when Count < MinArgs and MinArgs > 0. The value list
              // may be empty, which happens when MinArgs > 0 and no values were
              // given.
              _errorStream.AppendLine(string.Format("Too few arguments for option: {0} {1}", kvp.Key, string.Join(" ", kvp.Value)));
            }
          }
          else
          {
            // File and directory values are made absolute against the current directory, so later
            // existence checks and output see full paths.
            if (outVal.Attribute.IsFile || outVal.Attribute.IsDirectory)
            {
              List<string> fileList = new List<string>();
              foreach (string value in kvp.Value)
              {
                fileList.Add(Path.GetFullPath(value));
              }
              // KeyValuePair is immutable, so a new pair carries the resolved paths; argMap itself
              // keeps the original strings.
              kvp = new KeyValuePair<string, List<string>>(kvp.Key, fileList);
            }
            // ParseAndSet also receives the whole argMap and may clear _isValid through the ref
            // argument.
            outVal.ParseAndSet(argMap, kvp, _errorStream, ref _isValid);
          }
        }
        else
        {
          // Check if this was the help argument
          const bool ignoreCase = true;
          // Only keys that matched no option reach this point. "-Help" is compared ignoring case,
          // but "-?" is compared exactly.
          if (String.Compare(kvp.Key, "-Help", ignoreCase) == 0 || String.Compare(kvp.Key, "-?") == 0)
          {
            _bHelp = true;
          }
          else if (!string.IsNullOrEmpty(kvp.Key))
          {
            // Empty keys are skipped without error.
            _unrecognizedArgs.Add(kvp.Key);
          }
        }
      }
    }

    public void OutputParameters(TextWriter writer)
    {
      List<Tuple<string, string>> inFileArgs = new List<Tuple<string, string>>();
      List<Tuple<string, string>> outFileArgs = new List<Tuple<string, string>>();
      List<Tuple<string, string>> arguments = new List<Tuple<string, string>>();
      // Only options with a Title and a non-empty value are printed. File options are split into
      // input and output lists, and all others are printed as name = value.
      foreach (var opt in _options)
      {
        if (opt.Attribute.Title != null)
        {
          string valStr = opt.GetValueStr();

          if (!string.IsNullOrEmpty(valStr))
          {
            var argVal = new Tuple<string, string>(opt.Attribute.Title, valStr);

            if (opt.Attribute.IsFile)
            {
              if (opt.Attribute.IsInput)
              {
                inFileArgs.Add(argVal);
              }
              else
              {
                outFileArgs.Add(argVal);
              }
            }
            else
            {
              arguments.Add(argVal);
            }
          }
        }
      }

      // Enumerable.Max throws on an empty sequence, so this needs at least one input file and one
      // output file to be listed.
      int maxLen = System.Math.Max(inFileArgs.Max(i => i.Item1.Length), outFileArgs.Max(i => i.Item1.Length));
      // A negative width left-justifies the title; for example, maxLen 8 gives " {0,-8} {1}".
      string fmt = " {0," + -maxLen + "} {1}";
      foreach (var f in inFileArgs)
      {
        writer.WriteLine(fmt, f.Item1, f.Item2);
      }
      foreach (var f in outFileArgs)
      {
        writer.WriteLine(fmt, f.Item1, f.Item2);
      }
      writer.WriteLine();
      // Max needs at least one listed non-file argument here as well.
      int maxArgLen = arguments.Max(i => i.Item1.Length);
      fmt = " {0," + -maxArgLen + "} = {1}";
      foreach (var arg in arguments)
      {
        writer.WriteLine(fmt, arg.Item1, arg.Item2);
      }
      writer.WriteLine();
    }

    public void WriteHelp(TextWriter writer)
    {
      string exeName = Path.GetFileName(Application.ExecutablePath);
      writer.WriteLine("{0} version: {1}{2}", exeName, Application.ProductVersion, Environment.NewLine);
      writer.WriteLine("Usage:");
      writer.Write("{0}", Path.GetFileNameWithoutExtension(exeName));

      // The usage line lists the required options in declaration order, each followed by its
      // argument description.
      var requiredArgs = _options.Where(o => o.Attribute.Option != null && o.Attribute.IsRequired);
      foreach (var ra in requiredArgs)
      {
        writer.Write(" {0} {1}", ra.Attribute.Option, ra.Attribute.ArgumentDescription);
      }
      writer.WriteLine();
      writer.WriteLine();

      int maxOptionLen = 0;
      int maxArgLen = 0;
      foreach (var opt in _options)
      {
        if (opt.Attribute.Option != null)
        {
          int len = opt.Attribute.Option.Length;
          if (len > maxOptionLen)
            maxOptionLen = len;
          len = opt.Attribute.ArgumentDescription.Length;
          if (len > maxArgLen)
            maxArgLen = len;
        }
      }

      // GroupBy keeps groups in the order they first appear among the options.
      var groups = from o in _options
                   where o.Attribute.Option != null
                   group o by o.Attribute.Group into g
                   select g;

      // The option name is left-aligned and the argument description right-aligned; for example,
      // widths 6 and 5 give "  {0,-6}  {1,5}  ... {2} {3} ".
      var reqFormat = "  {0," + -1 * maxOptionLen + "}  {1," + maxArgLen + "}  ... {2} {3} ";
      var bracketFormat = " [{0," + -1 * maxOptionLen + "}  {1," + maxArgLen + "}] ... {2} {3} ";
      var doubleBracketFormat = " [{0," + -1 * maxOptionLen + "}  [{1," + maxArgLen + "}]] ... {2} {3} ";

      foreach (var group in groups)
      {
        writer.WriteLine("{0}:", group.Key);
        foreach (var opt in group)
        {
          if (opt.Attribute.ListInHelp)
          {
            // Required options are shown bare. Options with MinArgs 0 also bracket their argument,
            // and all others bracket the whole entry.
            if (opt.Attribute.IsRequired)
            {
              writer.WriteLine(reqFormat, opt.Attribute.Option, opt.Attribute.ArgumentDescription, opt.Attribute.Description, opt.DefaultValue);
            }
            else if (opt.Attribute.MinArgs == 0)
            {
              writer.WriteLine(doubleBracketFormat, opt.Attribute.Option, opt.Attribute.ArgumentDescription, opt.Attribute.Description, opt.DefaultValue);
            }
            else
            {
              writer.WriteLine(bracketFormat, opt.Attribute.Option, opt.Attribute.ArgumentDescription, opt.Attribute.Description, opt.DefaultValue);
            }
          }
        }
        writer.WriteLine();
      }
      writer.WriteLine();


      // Help is not a bound option, so its entry is written by hand.
      writer.WriteLine(" [-Help]");
    }

    public void ValidateOptions()
    {
      // A help request stops validation here, so no error text is added.
      if (_bHelp)
      {
        _isValid = false;
        return;
      }

      if (_missingArgs.Count > 0)
      {
        _errorStream.AppendLine("Some required arguments are missing:");
        foreach (var m in _missingArgs)
        {
          _errorStream.Append(m);
          _errorStream.Append(' ');
        }
        _errorStream.AppendLine();
        _isValid = false;
      }

      if (_unrecognizedArgs.Count > 0)
      {
        _errorStream.AppendLine("Unrecognized command arguments were specified: ");
        foreach (var um in _unrecognizedArgs)
        {
          _errorStream.Append(um);
          _errorStream.Append(' ');
        }
        _errorStream.AppendLine();
        _isValid = false;
        // Unrecognized arguments end validation before the file and directory checks, whereas
        // missing arguments alone do not.
        return;
      }

      // Only input files listed in help are checked for existence. Substring(1) drops the option's
      // first character, so "-in" is reported as "in".
      var iquery = _options.Where(o => o.Attribute.Option != null && o.Attribute.IsFile);
      foreach (var iq in iquery)
      {
        if (iq.Attribute.IsInput && iq.Attribute.ListInHelp)
        {
          string inFile = iq.GetValueStr();
          if (!string.IsNullOrEmpty(inFile) && !File.Exists(inFile))
          {
            _errorStream.AppendFormat("Unable to find {0} file \"{1}\"", iq.Attribute.Option.Substring(1), inFile);
            _errorStream.AppendLine();
            _isValid = false;
          }
        }
      }

      // This checks every directory option, named or not, and creates any missing directory as a
      // side effect of validation.
      var dquery = _options.Where(o => o.Attribute.IsDirectory);
      foreach (var dq in dquery)
      {
        string dir = dq.GetValueStr();
        if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
        {
          try
          {
            Directory.CreateDirectory(dir);
          }
          catch
          {
            _errorStream.AppendFormat("Unable to create directory \"{0}\"", dir);
            _errorStream.AppendLine();
            _isValid = false;
          }
        }
      }
    }
    #endregion
  }
}
