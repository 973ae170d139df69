using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

using ESBasic.Helpers;

namespace ESFramework.Engine.ContractStyle.Stream
{
    /// <summary>
    /// 作为一个Contract的基类. Contract用于独立MessageBody到一个Dll中.
    /// </summary>
    [Serializable]
    abstract public class BaseSerializeContract : ICloneable
    {
        protected BaseSerializeContract()
        {            
        }

        public byte[] ToStream()
        {
            return SerializeHelper.SerializeObject(this);
        }

        /// <summary>
        /// 浅拷贝.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }

        /// <summary>
        /// The body is read back only as TBody and the types of its fields; a body holding any other
        /// type gives default(TBody) without that type being built.
        /// </summary>
        public static TBody ParseBodyContract<TBody>(StreamMessage msg)
        {
            // Reads exactly MessageBodyLength bytes starting at Body.Offset. Any failure, such as
            // a null body, too little data or a type the binder rejects, is caught and returns
            // default(TBody).
            try
            {
                BinaryFormatter formatter = new BinaryFormatter();
                // The binder is set before Deserialize, so every type name in the stream is
                // checked.
                formatter.Binder = new ContractBinder(typeof(TBody));
                using (MemoryStream stream = new MemoryStream(msg.Body.Data, msg.Body.Offset, msg.StreamMessageHeader.MessageBodyLength))
                {
                    return (TBody)formatter.Deserialize(stream);
                }
            }
            catch (Exception)
            {
                return default(TBody);
            }
        }

        /// <summary>
        /// Binds the contract type and, down through their own fields, the types its fields are
        /// declared with; any other type name in the body throws.
        /// </summary>
        private class ContractBinder : SerializationBinder
        {
            private List<Type> allowedTypes = new List<Type>();

            public ContractBinder(Type contractType)
            {
                this.Allow(contractType);
            }

            /// <summary>
            /// Also allows array element types, generic arguments, and the field types of the type
            /// and all its base classes. For example, a field of type string[] allows string[] and
            /// string. The Contains check ends the recursion for a type that has a field of its own
            /// type.
            /// </summary>
            private void Allow(Type type)
            {
                if (type == null || this.allowedTypes.Contains(type))
                {
                    return;
                }
                this.allowedTypes.Add(type);
                this.Allow(type.GetElementType());
                foreach (Type argument in type.GetGenericArguments())
                {
                    this.Allow(argument);
                }
                for (Type declaring = type; declaring != null; declaring = declaring.BaseType)
                {
                    foreach (FieldInfo field in declaring.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        this.Allow(field.FieldType);
                    }
                }
            }

            public override Type BindToType(string assemblyName, string typeName)
            {
                // A name that cannot be resolved gives null. Null is never added to the list, so
                // that name throws too.
                Type type = Type.GetType(typeName + ", " + assemblyName);
                if (!this.allowedTypes.Contains(type))
                {
                    throw new SerializationException(typeName);
                }
                return type;
            }
        }
    }
}
