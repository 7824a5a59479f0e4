// Stand-in for the platform SDK (Lantedor.Sdk): an entity of a kind a plug-in defines.
using System;
using System.Collections.Generic;

namespace Lantedor.Sdk.Entities
{
    public class CustomEntity : Entity
    {
        /// <summary>
        /// customEntityType names the plug-in's kind of entity.
        /// </summary>
        public CustomEntity(string name, Guid customEntityType) : base(Guid.NewGuid(), EntityType.CustomEntity)
        {
            Name = name;
            CustomEntityType = customEntityType;
        }

        public Guid CustomEntityType { get; }

        /// <summary>
        /// The entity's runtime state, as text its plug-in chooses.
        /// </summary>
        public string State
        {
            get => GetValue<string>(nameof(State));
            set => SetValue(nameof(State), value);
        }

        public State RunningState
        {
            get => GetValue<State>(nameof(RunningState));
            set => SetValue(nameof(RunningState), value);
        }

        /// <summary>
        /// Text shown with the running state.
        /// </summary>
        public string StateExtra
        {
            get => GetValue<string>(nameof(StateExtra));
            set => SetValue(nameof(StateExtra), value);
        }

        /// <summary>
        /// The areas the entity is placed under.
        /// </summary>
        public IList<Guid> HierarchicalParents { get; } = new List<Guid>();

        public void AddHierarchicalParent(Guid parentGuid)
        {
            HierarchicalParents.Add(parentGuid);
        }

        /// <summary>
        /// The entity's creator gives it to the platform; the stand-in keeps no owners.
        /// </summary>
        public void ReleaseOwnership()
        {
        }

        /// <summary>
        /// The entity's configuration, as text its plug-in chooses.
        /// </summary>
        public string Xml
        {
            get => GetValue<string>(nameof(Xml));
            set => SetValue(nameof(Xml), value);
        }

        /// <summary>
        /// The type of the role that owns the entity (a sharing role's entities come from another
        /// system).
        /// </summary>
        public RoleType OwnerRoleType
        {
            get => GetValue<RoleType>(nameof(OwnerRoleType));
            set => SetValue(nameof(OwnerRoleType), value);
        }

        /// <summary>
        /// The entity's icon, large or small, for the desktop; the stand-in has no images.
        /// </summary>
        public System.Windows.Media.ImageSource GetIcon(bool large)
        {
            return null;
        }
    }
}
