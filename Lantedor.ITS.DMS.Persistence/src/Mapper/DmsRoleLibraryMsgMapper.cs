/*
 * Dapper Extensions mapping for DmsRoleLibraryMsg that keeps the Tags list out of the table
 * columns.
 */
using DapperExtensions.Mapper;
using Lantedor.ITS.DMS.Persistence.Models;

namespace Lantedor.ITS.DMS.Persistence.Mapper
{
    public sealed class DmsRoleLibraryMsgMapper : ClassMapper<DmsRoleLibraryMsg>
    {
        public DmsRoleLibraryMsgMapper()
        {
            Map(x => x.Tags).Ignore();
            AutoMap();
        }
    }
}
