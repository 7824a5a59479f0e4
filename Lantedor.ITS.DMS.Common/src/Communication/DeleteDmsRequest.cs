/*
 * Declares a request type bound to DeleteDmsRequestData through RequestBase.
 */
using ITSCommon.Communication.Base;
using ITSCommon.Serialization;

namespace Lantedor.ITS.DMS.Common.Communication
{
	public class DeleteDmsRequest : RequestBase<DeleteDmsRequestData, DeleteDmsRequest>
	{
	}
}
