using Lantedor.ITS.DMS.Common.Contracts;
using Lantedor.ITS.DMS.Common.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Lantedor.ITS.DMS.Common.Parking.FreeFlow
{
    /// <summary>
    /// This is a class that enables us to test the gathering of Free Flow Permits without needing to be connected to a Free Flow role.
    /// </summary>
    class TestParkingPermitSource : IParkingPermitSource
    {
        Dictionary<Guid, ParkingPermitModel> m_models = new Dictionary<Guid, ParkingPermitModel>();
        /// <summary>
        /// Seeding from the clock makes each run produce different fake usage.
        /// </summary>
        Random m_rand = new Random((int)DateTime.UtcNow.Ticks);

        int MAX_LOTS = 2;
        int MAX_PERMITS = 3;

        public TestParkingPermitSource()
        {
            for (int lotSuffix = 0; lotSuffix < MAX_LOTS; lotSuffix++)
            {
                var lotId = CreateGuidForInt("lot-", lotSuffix);
                for (int permitSuffix = 0; permitSuffix < MAX_PERMITS; permitSuffix++)
                {
                    var pp = new ParkingPermitModel(CreateGuidForInt("permit-", lotSuffix * MAX_PERMITS + permitSuffix), lotId,
                            string.Format("Lot {0:D4} Permit {1:D4}", lotSuffix, permitSuffix), 100, 0);
                    m_models.Add(pp.PermitId, pp);
                }
            }
        }

        public IEnumerable<ParkingPermitModel> GetParkingPermits()
        {
            // The loop bound is redrawn on each pass, so the number of updates is random and often
            // zero. Each update picks one of the first MAX_PERMITS models and sets its usage below
            // its allocation.
            for (int i = 0; i < m_rand.Next(MAX_PERMITS); ++i)
            {
                int index = m_rand.Next(MAX_PERMITS);
                var pp = m_models.Values.ToList()[index];
                pp.Update(pp.PermitName, pp.Allocated, m_rand.Next(pp.Allocated));
            }

            return m_models.Values;

        }

        private static Guid CreateGuidForInt(string prefix, int input)
        {
            using (var check = MD5.Create())
            {
                var seed = string.Format("{0}{1:D4}", prefix, input);
                // Hashing the prefix plus four-digit index makes each fake id repeatable across
                // runs, so "lot-0001" always maps to the same Guid. Permit indexes are numbered
                // across all lots, so each permit id stays unique.
                return new Guid(check.ComputeHash(Encoding.Default.GetBytes(seed)));
            }
        }
    }
}
