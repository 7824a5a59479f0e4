/*
 * Gives each sign model a display name. Unspecified becomes its member name in upper case using
 * the current culture, and one model uses a localized resource label. Every other model returns
 * its enum member name unchanged.
 */
using System;
using System.Globalization;
using Lantedor.ITS.DMS.Common.Properties;

namespace Lantedor.ITS.DMS.Common.Dms
{
    public static class DmsModelName
    {
        public static string Get(DmsModel model)
        {
            switch (model)
            {
                case DmsModel.Unspecified:
                    return model.ToString().ToUpper(CultureInfo.CurrentCulture);
                case DmsModel.DakDf2052:
                    return Resources.STE_LABEL_MODEL_DAK_DF2052;
                default:
                    return model.ToString();
            }
        }
    }
}
