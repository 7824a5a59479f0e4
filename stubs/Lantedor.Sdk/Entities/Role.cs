// Stand-in for the platform SDK (Lantedor.Sdk): a role, such as the one a plug-in runs in.
using System;

namespace Lantedor.Sdk.Entities
{
    public class Role : Entity
    {
        /// <summary>
        /// subType tells plug-in roles apart: each plug-in has its own.
        /// </summary>
        public Role(string name, RoleType type, Guid subType) : base(Guid.NewGuid(), EntityType.Role)
        {
            Name = name;
            Type = type;
            SubType = subType;
        }

        public RoleType Type { get; }

        public Guid SubType { get; }

        /// <summary>
        /// The server the role runs on.
        /// </summary>
        public Guid CurrentServer
        {
            get => GetValue<Guid>(nameof(CurrentServer));
            set => SetValue(nameof(CurrentServer), value);
        }

        /// <summary>
        /// The configuration of the plug-in running in the role, as text the plug-in chooses.
        /// </summary>
        public string SpecificConfiguration
        {
            get => GetValue<string>(nameof(SpecificConfiguration));
            set => SetValue(nameof(SpecificConfiguration), value);
        }

        public State RunningState
        {
            get => GetValue<State>(nameof(RunningState));
            set => SetValue(nameof(RunningState), value);
        }

        /// <summary>
        /// A role's server runs unless the host says otherwise.
        /// </summary>
        public bool IsOnline { get; set; } = true;
    }
}
