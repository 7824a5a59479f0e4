using DMSComms;
using DMSComms.Contracts;
using System;
using System.Collections.Generic;
using Lantedor.ITS.DMS.Client.Contracts;
using Lantedor.ITS.DMS.Common.Dms;

namespace Lantedor.ITS.DMS.Client.FontProviders
{
    /// <summary>
    /// Provides sign fonts downloaded via the engine.
    /// </summary>
    public sealed class SharedFontProvider : IFontProvider, IDisposable
    {
        #region Fields

        private readonly Font _defaultFont;

        private readonly Dictionary<int, DMSComms.Font> _fontDictionary;

        private readonly Guid _pluginGuid;

        private readonly IDMSControlService _service;

        #endregion

        #region Constructors

        public SharedFontProvider(Guid pluginGuid, Font defaultFont, IDMSControlService service)
        {
            if (defaultFont == null)
            {
                throw new ArgumentNullException(nameof(defaultFont));
            }

            if (service == null)
            {
                throw new ArgumentNullException(nameof(service));
            }

            _pluginGuid = pluginGuid;
            _defaultFont = defaultFont;
            _service = service;

            _fontDictionary = new Dictionary<int, Font>();
        }

        #endregion

        #region Implementation of IFontProvider

        /// <summary>
        /// Gets the default sign font.
        /// </summary>
        /// <returns>Default sign font.</returns>
        public DMSComms.Font GetDefaultFont()
        {
            return _defaultFont;
        }

        /// <summary>
        /// Gets a sign font at the set index.
        /// </summary>
        /// <param name="fontIndex">Font index.</param>
        /// <returns>Sign font.</returns>
        public DMSComms.Font GetFontAtIndex(int fontIndex)
        {
            // Fonts are cached per index for this provider's lifetime; only successful downloads
            // are cached, so a missing font is requested again on each call.
            if (_fontDictionary.TryGetValue(fontIndex, out var cachedFont))
            {
                return cachedFont;
            }

            // Fonts are fetched by plugin id, so they are shared across signs rather than fetched
            // for a particular sign.
            var downloadedFont = _service.GetCommonFont(_pluginGuid, fontIndex);

            if (downloadedFont != null)
            {
                _fontDictionary.Add(fontIndex, downloadedFont);

                return downloadedFont;
            }

            // Return the default font in case we're unable to find the desired one.
            return _defaultFont;
        }

        #endregion

        #region Implementation of IDisposable

        /// <summary>
        /// Dispose only empties the cache; the provider can still be used afterwards and will
        /// download again.
        /// </summary>
        public void Dispose()
        {
            _fontDictionary.Clear();
        }

        #endregion
    }

    /// <summary>
    /// Provides sign fonts downloaded on-demand via the engine.
    /// </summary>
    public sealed class CachingFontProvider : IFontProvider, IDisposable
    {
        #region Fields

        private readonly Font _defaultFont;

        private readonly Guid _dmsGuid;

        private readonly Dictionary<int, DMSComms.Font> _fontDictionary;

        private readonly IDMSControlService _service;

        #endregion

        #region Properties

        public Font DefaultFont => _defaultFont;

        public Guid DmsGuid => _dmsGuid;

        #endregion

        #region Constructors

        /// <summary>
        /// Both the default font and the service are required; the sign id is not checked.
        /// </summary>
        public CachingFontProvider(Guid dmsGuid, Font defaultFont, IDMSControlService service)
        {
            if (defaultFont == null)
            {
                throw new ArgumentNullException(nameof(defaultFont));
            }

            if (service == null)
            {
                throw new ArgumentNullException(nameof(service));
            }

            _dmsGuid = dmsGuid;
            _defaultFont = defaultFont;
            _service = service;

            _fontDictionary = new Dictionary<int, Font>();
        }

        #endregion

        #region Implementation of IDisposable

        /// <summary>
        /// Dispose only empties the cache; later calls download fonts again.
        /// </summary>
        public void Dispose()
        {
            _fontDictionary.Clear();
        }

        #endregion

        #region Implementation of IFontProvider

        /// <summary>
        /// Gets the default sign font.
        /// </summary>
        /// <returns>Default sign font.</returns>
        public DMSComms.Font GetDefaultFont()
        {
            return _defaultFont;
        }

        /// <summary>
        /// Gets a sign font at the set index.
        /// </summary>
        /// <param name="fontIndex">Font index.</param>
        /// <returns>Sign font.</returns>
        public DMSComms.Font GetFontAtIndex(int fontIndex)
        {
            if (_fontDictionary.TryGetValue(fontIndex, out var cachedFont))
            {
                return cachedFont;
            }

            // Fonts are fetched for this sign with a fixed 60000 ms timeout; failures fall back to
            // the default font without being cached.
            var downloadedFont = _service.GetFontForSign(_dmsGuid, fontIndex, out _, 60000);

            if (downloadedFont != null)
            {
                _fontDictionary.Add(fontIndex, downloadedFont);

                return downloadedFont;
            }

            // Return the default font in case we're unable to find the desired one.
            return _defaultFont;
        }

        #endregion
    }
}
