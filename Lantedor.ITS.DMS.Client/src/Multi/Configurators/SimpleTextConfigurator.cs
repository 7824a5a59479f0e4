/*
 * Lets a user pick one of the simple-text placeholders available for the current entity and emits
 * a tag that refers to the choice. The constructor resolves a control service and a simple-text
 * manager from the IoC container. GetConfiguration asks the service for EntityGuid's placeholders
 * and offers them as a required picker. It also hands the same dictionary to the manager.
 * GenerateTag reads the picker back under the same key and returns "[Tag:placeholderGuid]", or
 * null.
 */
using System;
using System.Collections.Generic;
using Lantedor.ITS.DMS.Client.Composition;
using Lantedor.ITS.DMS.Client.Contracts;
using Lantedor.ITS.DMS.Client.Multi.Properties;
using Lantedor.ITS.DMS.Common;
using Lantedor.ITS.DMS.Common.Contracts;
using Lantedor.ITS.DMS.Common.Multi;

namespace Lantedor.ITS.DMS.Client.Multi.Configurators
{
	/// <summary>
	/// <see cref="TagConfigurator{T}"/> whose <see cref="SimpleTextTag"/> has been specialized.
	/// </summary>
	public class SimpleTextConfigurator : TagConfigurator<SimpleTextTag>
	{
		private const string SimpleTextPlaceholderId = "SimpleTextPlaceholderId";

		private readonly IDMSControlService	m_DMSControlServiceManager;
		private readonly ISimpleTextManager	m_simpleTextManager;

		/// <summary>
		/// Initializes a new instance of the <see cref="SimpleTextConfigurator"/> class.
		/// </summary>
		/// <param name="tag">The tag to use to generate the simple text.</param>
		public SimpleTextConfigurator(SimpleTextTag tag)
			: base(tag)
		{
			// Both services are resolved once per instance, at construction, and reused by
			// GetConfiguration.
			m_DMSControlServiceManager  = IoC.GetInstance<IDMSControlService>();
			m_simpleTextManager			= IoC.GetInstance<ISimpleTextManager>();
		}

		/// <inheritdoc/>
		public override string Name
		{
			get
			{
				return Client.Properties.Resources.STE_LABEL_SIMPLE_TEXT;
			}
		}

		/// <inheritdoc />
		public override TagConfiguration GetConfiguration()
		{
			IReadOnlyDictionary<Guid, SimpleText> availableSimpleTextPlaceholders = m_DMSControlServiceManager.GetAvailableSimpleTextPlaceholders(EntityGuid);
			var entityItems = new List<EntityItem>();

			foreach (KeyValuePair<Guid, SimpleText> simpleTextEntityGuid in availableSimpleTextPlaceholders)
			{
				// Each entry becomes one choice, labelled with its SimpleText's Name and
				// identified by its key. An empty dictionary yields a picker with no choices.
				entityItems.Add(new EntityItem { Name = simpleTextEntityGuid.Value.Name, Guid = simpleTextEntityGuid.Key });
			}

			var simpleTextPlaceholder = new EntityTagProperty
			{
				Name = Client.Properties.Resources.STE_LABEL_SIMPLE_TEXT,
				IsRequired = true
			};

			simpleTextPlaceholder.SetItems(entityItems);

			// This replaces the manager's current values on each call, so they match the choices
			// offered by the latest GetConfiguration.
			m_simpleTextManager.CurrentSimpleTextValues = availableSimpleTextPlaceholders;

			return new TagConfiguration
			{
				Properties =
				{
					{ SimpleTextPlaceholderId, simpleTextPlaceholder }
				}
			};
		}

		/// <inheritdoc />
		public override string GenerateTag(TagConfiguration tagConfiguration)
		{
			if (tagConfiguration == null)
			{
				throw new ArgumentNullException("tagConfiguration");
			}

			TagProperty simpleTextPlaceholderProperty;

			// Null is returned when the key is absent or holds a property other than an
			// EntityTagProperty.
			if (!tagConfiguration.Properties.TryGetValue(SimpleTextPlaceholderId, out simpleTextPlaceholderProperty) || !(simpleTextPlaceholderProperty is EntityTagProperty))
			{
				return null;
			}

			var simpleTextPlaceholder = (EntityTagProperty)simpleTextPlaceholderProperty;
			return string.Format("[{0}:{1}]", Tag, simpleTextPlaceholder.EntityGuid);
		}
	}
}
