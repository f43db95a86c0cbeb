/*
 * Wraps one post-translational modification for editing in a bindable UI. Name and delta mass are
 * held in child validating view models, and property observers forward the children's IsValid
 * changes as this object's IsValid. The observers also turn text edits on a read-only instance
 * into exceptions. The plain setters for reagent, site and residues apply the same read-only
 * guard. ConvertToModel builds a new editable model from the current values.
 */
namespace SyreVik
{
    using System;
    using System.Diagnostics;
    using Nonlinear.Atlanta.MVVM;

    [DebuggerDisplay( "PostTranslationalModificationViewModel: Name: {Name} IsReadOnly: {IsReadOnly}" )]
    public class PostTranslationalModificationViewModel : BindableObject
    {
        private readonly NonEmptyUniqueNameViewModel name;
        private ModificationQuantitationReagent quantitationReagent;
        private readonly ValidatedDoubleViewModel deltaMass;
        private ModificationSite site;
        private string appliesTo;
        private readonly bool isReadOnly;
        /// <summary>
        /// Stored in fields so the handlers registered on the child view models stay with this
        /// instance for its lifetime.
        /// </summary>
        private readonly PropertyObserver<NonEmptyUniqueNameViewModel> namePropertyObserver;
        private readonly PropertyObserver<ValidatedDoubleViewModel> deltaMassPropertyObserver;

        /// <summary>
        /// A new modification starts as a side-chain entry with no reagent, zero delta mass and an
        /// empty residue string.
        /// </summary>
        public PostTranslationalModificationViewModel( string name )
            : this( name, ModificationQuantitationReagent.No, 0.0, ModificationSite.SideChain, string.Empty )
        {
        }

        public PostTranslationalModificationViewModel( string name, ModificationQuantitationReagent quantitationReagent, double deltaMass, ModificationSite site, string appliesTo )
        {
            // Text is set here, before the observers below exist, so the initial value triggers
            // neither handler.
            this.name = new NonEmptyUniqueNameViewModel
            {
                Text = name,
            };
            this.quantitationReagent = quantitationReagent;
            this.deltaMass = new ValidatedDoubleViewModel("Delta mass", deltaMass)
            {
                ErrorFormatForMissingValue = Properties.Resources.ErrorFormatForMissingDeltaMass,
                ErrorFormatForParsingFailure = Properties.Resources.ErrorFormatForParsingFailureOfDeltaMass
            };
            this.site = site;
            this.appliesTo = appliesTo;

            this.namePropertyObserver = new PropertyObserver<NonEmptyUniqueNameViewModel>(this.name);
            this.namePropertyObserver
                .RegisterHandler(vm => vm.IsValid, i =>
                {
                    this.RaisePropertyChanged( () => this.IsValid );
                });
            this.namePropertyObserver
                .RegisterHandler(vm => vm.Text, i =>
                {
                    // Any text change to the name on a read-only instance throws.
                    this.EnsureNotReadOnly();
                });

            this.deltaMassPropertyObserver = new PropertyObserver<ValidatedDoubleViewModel>( this.deltaMass );
            this.deltaMassPropertyObserver
                .RegisterHandler( vm => vm.IsValid, i =>
                {
                    this.RaisePropertyChanged( () => this.IsValid );
                } );
            this.deltaMassPropertyObserver
                .RegisterHandler( vm => vm.Text, i =>
                {
                    this.EnsureNotReadOnly();
                } );
        }

        public PostTranslationalModificationViewModel( PostTranslationalModification modification )
            : this( modification.Name, modification.QuantitationReagent, modification.Effect.DeltaMass, modification.Effect.Site, modification.Effect.AppliesTo )
        {
            // Assigned only after the chained constructor has finished, so building a read-only
            // instance never trips EnsureNotReadOnly during setup.
            this.isReadOnly = modification.IsReadOnly;
        }

        public bool IsReadOnly
        {
            get { return this.isReadOnly; }
        }

        public bool IsEditable
        {
            get { return !this.IsReadOnly; }
        }

        public ModificationQuantitationReagent QuantitationReagent
        {
            get
            {
                return this.quantitationReagent;
            }
            set
            {
                // The guard runs before the equality test, so even assigning the current value
                // throws when read-only.
                this.EnsureNotReadOnly();
                if( this.quantitationReagent == value )
                    return;

                this.quantitationReagent = value;
                RaisePropertyChanged( () => QuantitationReagent );
            }
        }

        public NonEmptyUniqueNameViewModel Name
        {
            get { return this.name; }
        }

        public ValidatedDoubleViewModel DeltaMass
        {
            get { return this.deltaMass; }
        }

        public ModificationSite Site
        {
            get
            {
                return this.site;
            }
            set
            {
                this.EnsureNotReadOnly();
                if( this.site == value )
                    return;

                this.site = value;
                RaisePropertyChanged( () => Site );
            }
        }

        public string AppliesTo
        {
            get
            {
                return this.appliesTo;
            }
            set
            {
                this.EnsureNotReadOnly();
                if( this.appliesTo == value )
                    return;

                this.appliesTo = value;
                RaisePropertyChanged( () => AppliesTo );
            }
        }

        public bool IsValid
        {
            get
            {
                // Only name and delta mass are validated; any site, reagent or residue string,
                // including empty, counts as valid.
                return this.name.IsValid
                       && this.deltaMass.IsValid;
            }
        }

        public PostTranslationalModification ConvertToModel()
        {
            // Always passes false for the model flag, even when this instance is read-only, and
            // reads Name.Value and DeltaMass.Value without checking IsValid first.
            return new PostTranslationalModification( this.Name.Value, false )
            {
                Effect = new ModificationEffect( this.DeltaMass.Value, this.Site, this.AppliesTo ),
                QuantitationReagent = this.QuantitationReagent
            };
        }

        private void EnsureNotReadOnly()
        {
            if( this.IsReadOnly )
                throw new InvalidOperationException( "Can't set properties when IsReadOnly is true" );
        }
    }
}
