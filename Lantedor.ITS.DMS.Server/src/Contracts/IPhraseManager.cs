/*
 * Disposable contract for phrases. It lists them by DmsPhraseType, applies update requests with a
 * bool result, has an InitiaizedFromDb call, and checks a DMSMessage against a blacklist.
 */
using System;
using System.Collections.Generic;

using DMSComms;

using Lantedor.ITS.DMS.Common.Communication;
using Lantedor.ITS.DMS.Common.Contracts;
using Lantedor.ITS.DMS.Common.Dms;

namespace Lantedor.ITS.DMS.Server.Contracts
{
    public interface IPhraseManager : IDisposable
    {
        IEnumerable<Phrase> GetPhrases(DmsPhraseType dataType);

        bool UpdatePhrases(UpdateDmsPhrasesRequestData reqData);

        void InitiaizedFromDb();

        bool CheckBlackList(DMSMessage currMessage);
    }
}
