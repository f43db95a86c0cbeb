/*
 * Models a named post-translational modification with its quantitation reagent setting, a
 * requirement and an effect, and raises change notifications when these properties change. New
 * instances start with no requirement, no reagent and read-only unless told otherwise. UpdateFrom
 * copies edited values from a view model with the same name, changing the existing Effect object
 * in place rather than replacing it.
 */
using System;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Windows.Input;
using Nonlinear.Atlanta.MVVM;

namespace SyreVik
{
    [DebuggerDisplay("PostTranslationalModification: Name: {Name} IsReadOnly: {IsReadOnly}")]
    public class PostTranslationalModification : BindableObject
    {
        private string name;
        private ModificationQuantitationReagent quantitationReagent;
        private ModificationRequirement requirement;
        private ModificationEffect effect;

        public PostTranslationalModification(string name, bool isReadOnly = true)
        {
            // The constructor leaves Effect null, so it must be assigned before UpdateFrom is
            // called.
            Name = name;
            IsReadOnly = isReadOnly;
            Requirement = ModificationRequirement.None;
            QuantitationReagent = ModificationQuantitationReagent.No;
        }

        public string Name
        {
            get { return name; }
            set
            {
                if (name == value)
                    return;
                name = value;
                RaisePropertyChanged(() => Name);
            }
        }

        /// <summary>
        /// Set only by the constructor and defaults to true.
        /// </summary>
        public bool IsReadOnly { get; private set; }

        public ModificationQuantitationReagent QuantitationReagent
        {
            get { return quantitationReagent; }
            set
            {
                if (quantitationReagent == value)
                    return;
                quantitationReagent = value;
                RaisePropertyChanged(() => QuantitationReagent);
            }
        }

        public ModificationRequirement Requirement
        {
            get { return requirement; }
            set
            {
                if (requirement == value)
                    return;
                requirement = value;
                RaisePropertyChanged(() => Requirement);
            }
        }

        public ICommand RemoveRequirementCommand
        {
            get
            {
                // A new command is built on every read; executing it clears the requirement back
                // to None.
                return new RelayCommand(commandParameter =>
                {
                    Requirement = ModificationRequirement.None;
                });
            }
        }

        public ModificationEffect Effect
        {
            get { return effect; }
            set
            {
                if (effect == value)
                    return;
                effect = value;
                RaisePropertyChanged(() => Effect);
            }
        }

        public void UpdateFrom(PostTranslationalModificationViewModel viewModel)
        {
            // Names must match exactly, so a view model that was renamed cannot update this
            // instance and throws.
            if (Name != viewModel.Name.Value)
                throw new InvalidOperationException("Can't update from a viewModel with a different name");
            QuantitationReagent = viewModel.QuantitationReagent;
            // Writes into the shared Effect object, so anything holding or bound to that effect
            // sees the new values.
            Effect.DeltaMass = viewModel.DeltaMass.Value;
            Effect.Site = viewModel.Site;
            Effect.AppliesTo = viewModel.AppliesTo;
        }
    }
}
