/*
 * Checks that request and response wrappers built on SerializableBase keep a data object's private
 * JSON members through a serialize-deserialize round trip. SignLibraryData holds its messages in a
 * private field and its Id behind a private setter, both marked JsonProperty. The request goes
 * through SerializationHelper and the response through the Serialize and Deserialize calls, and an
 * OwnerIP that was never set comes back null.
 */
using System;
using System.Collections.Generic;
using System.Net;
using ITSCommon.Communication.Base;
using ITSCommon.Serialization;
using Newtonsoft.Json;
using Xunit;

namespace ITSCommon.Tests
{
    public class BaseTests
    {
        // Shaped like the DMS request and response classes: data with private JSON members.
        public class SignLibraryData : SerializableBase<SignLibraryData>
        {
            /// <summary>
            /// Json.NET skips private fields unless they are marked like this, so this attribute is
            /// what carries the list under the name Messages.
            /// </summary>
            [JsonProperty("Messages")]
            private readonly List<string> _messages = new List<string>();

            /// <summary>
            /// A parameterless constructor the deserializer can use, which starts with an empty
            /// message list.
            /// </summary>
            public SignLibraryData() { }

            public SignLibraryData(Guid id, params string[] messages)
            {
                Id = id;
                _messages.AddRange(messages);
            }

            /// <summary>
            /// The attribute lets Json.NET set the Id through its private setter.
            /// </summary>
            [JsonProperty]
            public Guid Id { get; private set; }

            public IPAddress OwnerIP { get; set; }

            /// <summary>
            /// Returns a copy, so callers cannot change the private list.
            /// </summary>
            public List<string> GetMessages() => new List<string>(_messages);
        }

        public class UpdateSignLibraryRequest : RequestBase<SignLibraryData, UpdateSignLibraryRequest>
        {
        }

        public class GetSignLibraryResponse : ResponseBase<SignLibraryData, GetSignLibraryResponse>
        {
        }

        [Fact]
        public void RequestAndResponseRoundTripWithTheirPrivateMembers()
        {
            var id = Guid.NewGuid();
            var request = RequestBase<SignLibraryData, UpdateSignLibraryRequest>.Create(
                new SignLibraryData(id, "ROAD CLOSED", "DETOUR") { OwnerIP = IPAddress.Parse("10.1.2.3") });

            var sent = SerializationHelper.Deserialize<UpdateSignLibraryRequest>(SerializationHelper.Serialize(request));

            Assert.Equal(id, sent.Data.Id);
            Assert.Equal(new[] { "ROAD CLOSED", "DETOUR" }, sent.Data.GetMessages());
            // An IPAddress must survive the round trip and compare equal to a freshly parsed one.
            Assert.Equal(IPAddress.Parse("10.1.2.3"), sent.Data.OwnerIP);

            var answered = GetSignLibraryResponse.CreateSuccess(new SignLibraryData(id, "FOG"))
                .Serialize().Deserialize<GetSignLibraryResponse>();

            Assert.True(answered.Success);
            Assert.Equal(id, answered.Data.Id);
            Assert.Equal(new[] { "FOG" }, answered.Data.GetMessages());
            Assert.Null(answered.Data.OwnerIP);
        }
    }
}
