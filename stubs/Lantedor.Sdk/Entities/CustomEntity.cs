// Stand-in for the platform SDK (Lantedor.Sdk): an entity of a kind a plug-in defines.
using System;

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

        /// <summary>
        /// The entity's configuration, as text its plug-in chooses.
        /// </summary>
        public string Xml
        {
            get => GetValue<string>(nameof(Xml));
            set => SetValue(nameof(Xml), value);
        }
    }
}
