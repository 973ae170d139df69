/*
 * Serializes and parses message bodies for the stream (binary) contract style, picking per body
 * type between a contract type's own stream conversion and one of two compact serializers.
 * GetSerializeFormat reads a type's StreamContratAttribute once and caches the resulting strategy,
 * so CreateMessage and ParseBody pick the same serializer for the same type. CreateMessage puts
 * the body's byte count into the StreamMessageHeader. Framing constants and header parsing are
 * passed straight through to StreamMessageHeader.
 */
using System;
using System.Collections.Generic;
using ESFramework.Engine.ContractStyle.Stream;
using ESPlus.Serialization;
using ESFramework.Core;

namespace ESPlus.Core
{
    public class StreamPlusContractHelper : BasePlusContractHelper, IStreamContractHelper
    {
        #region Private
        /// <summary>
        /// ParseBody tests TBody with IsSubclassOf against this type, so only strict subclasses
        /// take the contract's own parsing path.
        /// </summary>
        private Type basicSerializeContractType = typeof(BaseSerializeContract);
        /// <summary>
        /// Maps a body type to its strategy; it is filled lazily and shared by both directions, and
        /// every access goes through the lock in GetSerializeFormat.
        /// </summary>
        private Dictionary<Type ,SerializeStrategy> serializeFormatDict = new Dictionary<Type,SerializeStrategy>();
        

        /// <summary>
        /// The lock makes the check-then-add atomic, so two threads seeing a new type at once
        /// cannot both call Add and hit a duplicate-key exception.
        /// </summary>
        private SerializeStrategy GetSerializeFormat(Type requestBodyType)
        {
            lock (serializeFormatDict)
            {
                if (!serializeFormatDict.ContainsKey(requestBodyType))
                {
                    // With inherit set to false, an attribute on a base class is not seen, and
                    // only the first attribute found is used.
                    object[] objs = requestBodyType.GetCustomAttributes(typeof(StreamContratAttribute), false);
                    if (objs == null || objs.Length == 0)
                    {
                        // Types without the attribute default to the property-based serializer.
                        this.serializeFormatDict.Add(requestBodyType, SerializeStrategy.Property);
                    }
                    else
                    {
                        this.serializeFormatDict.Add(requestBodyType, ((StreamContratAttribute)objs[0]).SerializeStrategy);
                    }
                }
                return this.serializeFormatDict[requestBodyType];
            }
        }
        #endregion   

        #region BasePlusContractHelper Members

        public override ContractFormatStyle ContractFormatStyle
        {
            get 
            {
                return ContractFormatStyle.Stream;
            }
        }

        public override IMessage CreateMessage<TBody>(string userID, int messageType, TBody body, string destID, int messageID)
        {
            // A null body stays null, so the header length becomes 0 and the message carries no
            // body bytes.
            byte[] binBody = null;
            if (body != null)
            {
                BaseSerializeContract contract = body as BaseSerializeContract;
                if (contract != null)
                {
                    binBody = contract.ToStream();
                }
                else  
                {
                    // The strategy is keyed on the static TBody, not on the runtime type of the
                    // body.
                    SerializeStrategy serializeFormat = GetSerializeFormat(typeof(TBody));
                    binBody = (serializeFormat == SerializeStrategy.Property) ? CompactPropertySerializer.Default.Serialize<TBody>(body) : CompactFieldSerializer.Default.Serialize<TBody>(body);  
                }
            }
            // The length field is the serialized size, for example 12 for a 12-byte body, or 0
            // when there is no body.
            StreamMessageHeader header = new StreamMessageHeader(userID, messageType, binBody == null ? 0 : binBody.Length, destID, messageID);
            return new StreamMessage(header, binBody, 0, null);
        }


        public override TBody ParseBody<TBody>(IMessage msg) 
        {
            StreamMessage streamMsg = (StreamMessage)msg;
           
            Type bodyType =  typeof(TBody);
            // The choice here comes from TBody alone, while CreateMessage tests the runtime
            // instance.
            if (bodyType.IsSubclassOf(this.basicSerializeContractType))
            {
                return BaseSerializeContract.ParseBodyContract<TBody>(streamMsg);
            }
            SerializeStrategy serializeFormat = GetSerializeFormat(bodyType);
            // Deserializes from the shared body buffer starting at its offset rather than from a
            // copied array.
            return (serializeFormat == SerializeStrategy.Property) ? CompactPropertySerializer.Default.Deserialize<TBody>(streamMsg.Body.Data, streamMsg.Body.Offset) : CompactFieldSerializer.Default.Deserialize<TBody>(streamMsg.Body.Data, streamMsg.Body.Offset);
          
        }

        #endregion

        #region IStreamContractHelper Members

        public ushort MessageStartToken
        {
            get { return StreamMessageHeader.StartToken; }
        }

        public int MessageHeaderLength
        {
            get { return StreamMessageHeader.HeaderLength; }
        }

        public ESFramework.Engine.ContractStyle.Stream.IStreamMessageHeader ParseMessageHeader(byte[] data, int offset)
        {
            return StreamMessageHeader.ParseHeader(data,offset);
        }

        #endregion
    }
}
