#pragma warning disable CS1591, CS0612, CS3021, IDE1006
namespace DataProfile.ProtoBufModel
{
    /// <summary>
    /// Holds no instance state: the only shared data is the static knownTypes array, and every
    /// Write and Read overload is static, so one instance can serve any number of callers.
    /// </summary>
    public sealed class DataProfileSerializer : global::ProtoBuf.Meta.TypeModel
    {
        /// <summary>
        /// A type's position here is its integer key, and that key must match the case labels 0 to
        /// 7 in both Serialize and Deserialize. Adding a type at the end keeps the existing keys.
        /// Inserting or reordering shifts every key after the change, and the switches would then
        /// cast values to the wrong type.
        /// </summary>
        private static readonly global::System.Type[] knownTypes = new global::System.Type[]
        {
            typeof(global::DataProfile.ProtoBufModel.SerializedOptions),
            typeof(global::DataProfile.ProtoBufModel.SerializedPrimitives),
            typeof(global::DataProfile.ProtoBufModel.SerializedProfile),
            typeof(global::System.Collections.Generic.KeyValuePair<string, string>),
            typeof(global::System.Collections.Generic.KeyValuePair<string, global::System.Collections.Generic.Dictionary<string, string>>),
            typeof(global::System.Collections.Generic.KeyValuePair<string, bool>),
            typeof(global::System.Collections.Generic.KeyValuePair<string, int>),
            typeof(global::System.Collections.Generic.KeyValuePair<string, float>)
        };

        /// <summary>
        /// Writes globalOptions as repeated field 1 and deviceOptions as repeated field 2, one
        /// entry per field occurrence. A null dictionary writes nothing, so null and empty
        /// dictionaries produce the same bytes, and both come back as whatever the reader's
        /// instance already holds.
        /// </summary>
        private static void Write(global::DataProfile.ProtoBufModel.SerializedOptions obj, global::ProtoBuf.ProtoWriter dest)
        {
            // Compares exact runtime types, so an instance of a derived type is rejected with an
            // exception instead of being written with only its base fields.
            var __typeName = obj.GetType();
            if (!object.ReferenceEquals(__typeName, typeof(global::DataProfile.ProtoBufModel.SerializedOptions)))
            {
                global::ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(global::DataProfile.ProtoBufModel.SerializedOptions), __typeName);
            }

            if (obj.globalOptions != null)
            {
                // Entries come out in the dictionary's enumeration order. Since each entry becomes
                // a separate field 1 record, a dictionary of three entries produces three headers
                // in a row.
                foreach (var __item in obj.globalOptions)
                {
                    // WireType.String means length-delimited, which is what an embedded message
                    // needs. The pair's bytes are framed by the sub-item calls that follow.
                    global::ProtoBuf.ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.String, dest);
                    // The token returned here must be passed to EndSubItem after the pair's fields
                    // are written. EndSubItem closes the sub-message and settles its length
                    // prefix, so the two calls must stay paired around the nested Write.
                    var __key = global::ProtoBuf.ProtoWriter.StartSubItem(null, dest);
                    // Overload resolution on the element type picks the KeyValuePair<string,
                    // string> writer, which writes the key and value as fields 1 and 2 of the
                    // sub-message.
                    Write(__item, dest);
                    global::ProtoBuf.ProtoWriter.EndSubItem(__key, dest);
                }
            }

            if (obj.deviceOptions != null)
            {
                foreach (var __item in obj.deviceOptions)
                {
                    // Each deviceOptions entry has a whole dictionary as its value. Its writer
                    // therefore nests another repeated sub-message inside this one, two levels
                    // deep.
                    global::ProtoBuf.ProtoWriter.WriteFieldHeader(2, global::ProtoBuf.WireType.String, dest);
                    var __key = global::ProtoBuf.ProtoWriter.StartSubItem(null, dest);
                    Write(__item, dest);
                    global::ProtoBuf.ProtoWriter.EndSubItem(__key, dest);
                }
            }
        }

        /// <summary>
        /// Takes either null or an existing instance to merge into, and returns the instance that
        /// was filled. Dictionaries already on a passed-in object keep their entries and gain the
        /// new ones.
        /// </summary>
        private static global::DataProfile.ProtoBufModel.SerializedOptions Read(global::DataProfile.ProtoBufModel.SerializedOptions obj, global::ProtoBuf.ProtoReader source)
        {
            int __fieldNumber;
            // ReadFieldHeader returns 0 at the end of the current message or sub-message, which
            // ends the loop. Fields may arrive in any order and may repeat.
            while ((__fieldNumber = source.ReadFieldHeader()) > 0)
            {
                switch (__fieldNumber)
                {
                    case 1:
                        {
                            // Creates the object only once a field is seen. NoteObject registers
                            // the new instance with the reader before any of its content is read.
                            if (obj == null) { obj = new global::DataProfile.ProtoBufModel.SerializedOptions(); global::ProtoBuf.ProtoReader.NoteObject(obj, source); }
                            // Reusing the existing dictionary makes later occurrences of field 1
                            // add to entries gathered earlier, even when other fields came in
                            // between.
                            global::System.Collections.Generic.Dictionary<string, string> oldVal = obj.globalOptions;
                            var oldValOrDefault = oldVal;
                            if (oldVal == null) oldVal = new global::System.Collections.Generic.Dictionary<string, string>();
                            // Saves the field number so that the loop below keeps consuming
                            // entries only while the next header has this same number.
                            int newFieldNumber = source.FieldNumber;
                            // Uses a do-while because the header for the first entry has already
                            // been consumed by the outer loop. TryReadFieldHeader then reads the
                            // next header only if it matches, and otherwise leaves it for the
                            // outer loop.
                            do
                            {
                                var __token = global::ProtoBuf.ProtoReader.StartSubItem(source);
                                var __pair = Read(default(global::System.Collections.Generic.KeyValuePair<string, string>), source);
                                // Once the sub-message is closed, the pair is added through
                                // ICollection.Add. On a Dictionary this throws ArgumentException
                                // when the key is already present, for example the same key sent
                                // twice. It throws ArgumentNullException when the entry had no
                                // field 1, because the key is then still null.
                                global::ProtoBuf.ProtoReader.EndSubItem(__token, source);
                                ((global::System.Collections.Generic.ICollection<global::System.Collections.Generic.KeyValuePair<string, string>>)oldVal).Add(__pair);
                            } while (source.TryReadFieldHeader(newFieldNumber));
                            // newVal stays null when entries went into the dictionary the object
                            // already had, so the field is not reassigned. It is non-null only
                            // when a fresh dictionary was created here, and that one must be
                            // stored on the object.
                            var newVal = object.ReferenceEquals(oldVal, oldValOrDefault) ? null : oldVal;
                            if (newVal != null) obj.globalOptions = newVal;
                        }
                        break;
                    case 2:
                        {
                            if (obj == null) { obj = new global::DataProfile.ProtoBufModel.SerializedOptions(); global::ProtoBuf.ProtoReader.NoteObject(obj, source); }
                            // Uses the same merge pattern as field 1. An incoming entry whose key
                            // already exists in deviceOptions throws instead of merging its inner
                            // dictionary.
                            global::System.Collections.Generic.Dictionary<string, global::System.Collections.Generic.Dictionary<string, string>> oldVal = obj.deviceOptions;
                            var oldValOrDefault = oldVal;
                            if (oldVal == null) oldVal = new global::System.Collections.Generic.Dictionary<string, global::System.Collections.Generic.Dictionary<string, string>>();
                            int newFieldNumber = source.FieldNumber;
                            do
                            {
                                var __token = global::ProtoBuf.ProtoReader.StartSubItem(source);
                                // Each entry's reader builds its own inner dictionary from its
                                // nested field 2 records, starting from a default pair whose value
                                // is null.
                                var __pair = Read(default(global::System.Collections.Generic.KeyValuePair<string, global::System.Collections.Generic.Dictionary<string, string>>), source);
                                global::ProtoBuf.ProtoReader.EndSubItem(__token, source);
                                ((global::System.Collections.Generic.ICollection<global::System.Collections.Generic.KeyValuePair<string, global::System.Collections.Generic.Dictionary<string, string>>>)oldVal).Add(__pair);
                            } while (source.TryReadFieldHeader(newFieldNumber));
                            var newVal = object.ReferenceEquals(oldVal, oldValOrDefault) ? null : oldVal;
                            if (newVal != null) obj.deviceOptions = newVal;
                        }
                        break;
                    // Still creates the object for an unrecognised field, so a message holding
                    // only unknown fields yields an instance rather than null.
                    default:
                        if (obj == null)
                        {
                            obj = new global::DataProfile.ProtoBufModel.SerializedOptions();
                            global::ProtoBuf.ProtoReader.NoteObject(obj, source);
                        }

                        // Skips the unknown field's payload based on its wire type, which lets
                        // newer data with extra fields still be read.
                        source.SkipField();
                        break;
                }
            }
            // Empty input still produces an object, with both dictionaries empty.
            if (obj == null)
            {
                obj = new global::DataProfile.ProtoBufModel.SerializedOptions();
                global::ProtoBuf.ProtoReader.NoteObject(obj, source);
            }

            // Returns the same reference that was passed in when it was non-null. Callers that
            // merge can therefore ignore the return value, but callers that passed null cannot.
            return obj;
        }

        /// <summary>
        /// Uses the same entry-per-field layout as the options writer, with four maps on fields 1
        /// to 4 in the order bools, strings, ints, floats. A null map writes no records.
        /// </summary>
        private static void Write(global::DataProfile.ProtoBufModel.SerializedPrimitives obj, global::ProtoBuf.ProtoWriter dest)
        {
            var __typeName = obj.GetType();
            if (!object.ReferenceEquals(__typeName, typeof(global::DataProfile.ProtoBufModel.SerializedPrimitives)))
            {
                global::ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(global::DataProfile.ProtoBufModel.SerializedPrimitives), __typeName);
            }

            if (obj.bools != null)
            {
                foreach (var __item in obj.bools)
                {
                    // The bool value inside each entry sub-message is written as a varint. The
                    // string-keyed sub-message itself is still framed as length-delimited.
                    global::ProtoBuf.ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.String, dest);
                    var __key = global::ProtoBuf.ProtoWriter.StartSubItem(null, dest);
                    Write(__item, dest);
                    global::ProtoBuf.ProtoWriter.EndSubItem(__key, dest);
                }
            }

            if (obj.strings != null)
            {
                foreach (var __item in obj.strings)
                {
                    // Goes to the same string-pair writer used by globalOptions. Pairs with a null
                    // value omit field 2 entirely.
                    global::ProtoBuf.ProtoWriter.WriteFieldHeader(2, global::ProtoBuf.WireType.String, dest);
                    var __key = global::ProtoBuf.ProtoWriter.StartSubItem(null, dest);
                    Write(__item, dest);
                    global::ProtoBuf.ProtoWriter.EndSubItem(__key, dest);
                }
            }

            if (obj.ints != null)
            {
                foreach (var __item in obj.ints)
                {
                    // Int values inside the entry are written as varints, so small non-negative
                    // values take fewer bytes than large or negative ones.
                    global::ProtoBuf.ProtoWriter.WriteFieldHeader(3, global::ProtoBuf.WireType.String, dest);
                    var __key = global::ProtoBuf.ProtoWriter.StartSubItem(null, dest);
                    Write(__item, dest);
                    global::ProtoBuf.ProtoWriter.EndSubItem(__key, dest);
                }
            }

            if (obj.floats != null)
            {
                foreach (var __item in obj.floats)
                {
                    // Float values inside the entry are always four fixed bytes, whatever the
                    // value.
                    global::ProtoBuf.ProtoWriter.WriteFieldHeader(4, global::ProtoBuf.WireType.String, dest);
                    var __key = global::ProtoBuf.ProtoWriter.StartSubItem(null, dest);
                    Write(__item, dest);
                    global::ProtoBuf.ProtoWriter.EndSubItem(__key, dest);
                }
            }
        }

        /// <summary>
        /// Follows the same merge logic as the options reader, once per map. Each map keeps its own
        /// field number, so entries never cross between maps even when fields come interleaved.
        /// </summary>
        private static global::DataProfile.ProtoBufModel.SerializedPrimitives Read(global::DataProfile.ProtoBufModel.SerializedPrimitives obj, global::ProtoBuf.ProtoReader source)
        {
            int __fieldNumber;
            while ((__fieldNumber = source.ReadFieldHeader()) > 0)
            {
                switch (__fieldNumber)
                {
                    case 1:
                        {
                            if (obj == null) { obj = new global::DataProfile.ProtoBufModel.SerializedPrimitives(); global::ProtoBuf.ProtoReader.NoteObject(obj, source); }
                            global::System.Collections.Generic.Dictionary<string, bool> oldVal = obj.bools;
                            var oldValOrDefault = oldVal;
                            if (oldVal == null) oldVal = new global::System.Collections.Generic.Dictionary<string, bool>();
                            // Saves field number 1 so the run of consecutive bool entries is read
                            // in one pass.
                            int newFieldNumber = source.FieldNumber;
                            do
                            {
                                var __token = global::ProtoBuf.ProtoReader.StartSubItem(source);
                                // Starts each bool entry from a default pair, so an entry that
                                // omits field 2 adds false under its key.
                                var __pair = Read(default(global::System.Collections.Generic.KeyValuePair<string, bool>), source);
                                global::ProtoBuf.ProtoReader.EndSubItem(__token, source);
                                ((global::System.Collections.Generic.ICollection<global::System.Collections.Generic.KeyValuePair<string, bool>>)oldVal).Add(__pair);
                            } while (source.TryReadFieldHeader(newFieldNumber));
                            // Null here means the existing bools map was filled in place and needs
                            // no reassignment.
                            var newVal = object.ReferenceEquals(oldVal, oldValOrDefault) ? null : oldVal;
                            if (newVal != null) obj.bools = newVal;
                        }
                        break;
                    case 2:
                        {
                            if (obj == null) { obj = new global::DataProfile.ProtoBufModel.SerializedPrimitives(); global::ProtoBuf.ProtoReader.NoteObject(obj, source); }
                            global::System.Collections.Generic.Dictionary<string, string> oldVal = obj.strings;
                            var oldValOrDefault = oldVal;
                            if (oldVal == null) oldVal = new global::System.Collections.Generic.Dictionary<string, string>();
                            // A run of consecutive string entries is read the same way. A missing
                            // value field leaves that entry's value null.
                            int newFieldNumber = source.FieldNumber;
                            do
                            {
                                var __token = global::ProtoBuf.ProtoReader.StartSubItem(source);
                                var __pair = Read(default(global::System.Collections.Generic.KeyValuePair<string, string>), source);
                                global::ProtoBuf.ProtoReader.EndSubItem(__token, source);
                                ((global::System.Collections.Generic.ICollection<global::System.Collections.Generic.KeyValuePair<string, string>>)oldVal).Add(__pair);
                            } while (source.TryReadFieldHeader(newFieldNumber));
                            var newVal = object.ReferenceEquals(oldVal, oldValOrDefault) ? null : oldVal;
                            if (newVal != null) obj.strings = newVal;
                        }
                        break;
                    case 3:
                        {
                            if (obj == null) { obj = new global::DataProfile.ProtoBufModel.SerializedPrimitives(); global::ProtoBuf.ProtoReader.NoteObject(obj, source); }
                            global::System.Collections.Generic.Dictionary<string, int> oldVal = obj.ints;
                            var oldValOrDefault = oldVal;
                            if (oldVal == null) oldVal = new global::System.Collections.Generic.Dictionary<string, int>();
                            // For int entries, a sub-message without field 2 adds the value 0.
                            int newFieldNumber = source.FieldNumber;
                            do
                            {
                                var __token = global::ProtoBuf.ProtoReader.StartSubItem(source);
                                var __pair = Read(default(global::System.Collections.Generic.KeyValuePair<string, int>), source);
                                global::ProtoBuf.ProtoReader.EndSubItem(__token, source);
                                ((global::System.Collections.Generic.ICollection<global::System.Collections.Generic.KeyValuePair<string, int>>)oldVal).Add(__pair);
                            } while (source.TryReadFieldHeader(newFieldNumber));
                            var newVal = object.ReferenceEquals(oldVal, oldValOrDefault) ? null : oldVal;
                            if (newVal != null) obj.ints = newVal;
                        }
                        break;
                    case 4:
                        {
                            if (obj == null) { obj = new global::DataProfile.ProtoBufModel.SerializedPrimitives(); global::ProtoBuf.ProtoReader.NoteObject(obj, source); }
                            global::System.Collections.Generic.Dictionary<string, float> oldVal = obj.floats;
                            var oldValOrDefault = oldVal;
                            if (oldVal == null) oldVal = new global::System.Collections.Generic.Dictionary<string, float>();
                            // For float entries, a sub-message without field 2 adds 0f.
                            int newFieldNumber = source.FieldNumber;
                            do
                            {
                                var __token = global::ProtoBuf.ProtoReader.StartSubItem(source);
                                var __pair = Read(default(global::System.Collections.Generic.KeyValuePair<string, float>), source);
                                global::ProtoBuf.ProtoReader.EndSubItem(__token, source);
                                ((global::System.Collections.Generic.ICollection<global::System.Collections.Generic.KeyValuePair<string, float>>)oldVal).Add(__pair);
                            } while (source.TryReadFieldHeader(newFieldNumber));
                            var newVal = object.ReferenceEquals(oldVal, oldValOrDefault) ? null : oldVal;
                            if (newVal != null) obj.floats = newVal;
                        }
                        break;
                    default:
                        if (obj == null)
                        {
                            obj = new global::DataProfile.ProtoBufModel.SerializedPrimitives();
                            global::ProtoBuf.ProtoReader.NoteObject(obj, source);
                        }

                        // Unknown field numbers, including any number above 4, are skipped after
                        // making sure the object exists.
                        source.SkipField();
                        break;
                }
            }
            // For empty input, all four maps stay empty.
            if (obj == null)
            {
                obj = new global::DataProfile.ProtoBufModel.SerializedPrimitives();
                global::ProtoBuf.ProtoReader.NoteObject(obj, source);
            }

            // When a non-null instance was passed in, it is returned with its four maps merged in
            // place.
            return obj;
        }

        /// <summary>
        /// Writes two scalar fields and no maps: profileData as field 1 and appProfileVersion as
        /// field 2, each omitted when null.
        /// </summary>
        private static void Write(global::DataProfile.ProtoBufModel.SerializedProfile obj, global::ProtoBuf.ProtoWriter dest)
        {
            var __typeName = obj.GetType();
            if (!object.ReferenceEquals(__typeName, typeof(global::DataProfile.ProtoBufModel.SerializedProfile)))
            {
                global::ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(global::DataProfile.ProtoBufModel.SerializedProfile), __typeName);
            }

            // Only null is skipped, so an empty array is still written, as field 1 with length 0.
            byte[] profileData = obj.profileData;
            if (profileData != null)
            {
                global::ProtoBuf.ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.String, dest);
                global::ProtoBuf.ProtoWriter.WriteBytes(profileData, dest);
            }

            // Strings are written as length-delimited UTF-8 under field 2.
            string appProfileVersion = obj.appProfileVersion;
            if (appProfileVersion != null)
            {
                global::ProtoBuf.ProtoWriter.WriteFieldHeader(2, global::ProtoBuf.WireType.String, dest);
                global::ProtoBuf.ProtoWriter.WriteString(appProfileVersion, dest);
            }
        }

        /// <summary>
        /// Merges into an existing instance when given one. Repeated occurrences of a field are
        /// combined as described below rather than rejected.
        /// </summary>
        private static global::DataProfile.ProtoBufModel.SerializedProfile Read(global::DataProfile.ProtoBufModel.SerializedProfile obj, global::ProtoBuf.ProtoReader source)
        {
            int __fieldNumber;
            while ((__fieldNumber = source.ReadFieldHeader()) > 0)
            {
                switch (__fieldNumber)
                {
                    case 1:
                        {
                            if (obj == null) { obj = new global::DataProfile.ProtoBufModel.SerializedProfile(); global::ProtoBuf.ProtoReader.NoteObject(obj, source); }
                            // AppendBytes joins the incoming bytes onto the current array. For
                            // example, an existing 3-byte profileData followed by a 2-byte field 1
                            // yields 5 bytes, and when the current array is null the result is
                            // just the incoming bytes.
                            var newVal = global::ProtoBuf.ProtoReader.AppendBytes(obj.profileData, source);
                            if (newVal != null) obj.profileData = newVal;
                        }
                        break;
                    case 2:
                        {
                            if (obj == null) { obj = new global::DataProfile.ProtoBufModel.SerializedProfile(); global::ProtoBuf.ProtoReader.NoteObject(obj, source); }
                            // Unlike the byte field, a repeated field 2 replaces the string, so
                            // the last occurrence wins.
                            var newVal = source.ReadString();
                            if (newVal != null) obj.appProfileVersion = newVal;
                        }
                        break;
                    default:
                        if (obj == null)
                        {
                            obj = new global::DataProfile.ProtoBufModel.SerializedProfile();
                            global::ProtoBuf.ProtoReader.NoteObject(obj, source);
                        }

                        source.SkipField();
                        break;
                }
            }
            // When the input has no fields, a new instance is returned and both of its fields keep
            // the values its constructor leaves.
            if (obj == null)
            {
                obj = new global::DataProfile.ProtoBufModel.SerializedProfile();
                global::ProtoBuf.ProtoReader.NoteObject(obj, source);
            }

            return obj;
        }

        /// <summary>
        /// Field numbers 1 for key and 2 for value are shared by every pair writer, which keeps all
        /// map entries in one layout. Here either part is left out when it is null.
        /// </summary>
        private static void Write(global::System.Collections.Generic.KeyValuePair<string, string> obj, global::ProtoBuf.ProtoWriter dest)
        {
            string key = obj.Key;
            if (key != null)
            {
                global::ProtoBuf.ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.String, dest);
                global::ProtoBuf.ProtoWriter.WriteString(key, dest);
            }

            string value = obj.Value;
            if (value != null)
            {
                global::ProtoBuf.ProtoWriter.WriteFieldHeader(2, global::ProtoBuf.WireType.String, dest);
                global::ProtoBuf.ProtoWriter.WriteString(value, dest);
            }
        }

        /// <summary>
        /// Starts from the key and value of the pair passed in, so a field missing from the input
        /// keeps that prior value. When called with default(...), both start as null.
        /// </summary>
        private static global::System.Collections.Generic.KeyValuePair<string, string> Read(global::System.Collections.Generic.KeyValuePair<string, string> item, global::ProtoBuf.ProtoReader source)
        {
            string key = item.Key;
            string value = item.Value;

            int fieldNumber;
            while ((fieldNumber = source.ReadFieldHeader()) > 0)
            {
                switch (fieldNumber)
                {
                    case 1:
                        {
                            // A repeated key field replaces the earlier one, so the last key wins.
                            var newKey = source.ReadString();
                            if (newKey != null) key = newKey;
                        }
                        break;
                    case 2:
                        {
                            var newValue = source.ReadString();
                            if (newValue != null) value = newValue;
                        }
                        break;
                    default:
                        // Skips unknown fields inside the entry, so extra fields in a map entry
                        // are tolerated.
                        source.SkipField();
                        break;
                }
            }

            // KeyValuePair has no setters, so the result is built once from the gathered locals
            // after the sub-message ends.
            item = new global::System.Collections.Generic.KeyValuePair<string, string>(key, value);
            return item;
        }

        /// <summary>
        /// Writes the key as field 1, then each inner entry as a repeated field 2 sub-message. An
        /// empty inner dictionary writes no field 2 at all, so a pair ("a", empty) reads back as
        /// ("a", null).
        /// </summary>
        private static void Write(global::System.Collections.Generic.KeyValuePair<string, global::System.Collections.Generic.Dictionary<string, string>> obj, global::ProtoBuf.ProtoWriter dest)
        {
            string key = obj.Key;
            if (key != null)
            {
                global::ProtoBuf.ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.String, dest);
                global::ProtoBuf.ProtoWriter.WriteString(key, dest);
            }

            global::System.Collections.Generic.Dictionary<string, string> value = obj.Value;
            if (value != null)
            {
                foreach (var __item in value)
                {
                    global::ProtoBuf.ProtoWriter.WriteFieldHeader(2, global::ProtoBuf.WireType.String, dest);
                    var __key = global::ProtoBuf.ProtoWriter.StartSubItem(null, dest);
                    Write(__item, dest);
                    global::ProtoBuf.ProtoWriter.EndSubItem(__key, dest);
                }
            }
        }

        /// <summary>
        /// Builds the inner dictionary from every field 2 run found in this entry. Runs that arrive
        /// separately are added to the same local dictionary.
        /// </summary>
        private static global::System.Collections.Generic.KeyValuePair<string, global::System.Collections.Generic.Dictionary<string, string>> Read(global::System.Collections.Generic.KeyValuePair<string, global::System.Collections.Generic.Dictionary<string, string>> item, global::ProtoBuf.ProtoReader source)
        {
            string key = item.Key;
            global::System.Collections.Generic.Dictionary<string, string> value = item.Value;

            int fieldNumber;
            while ((fieldNumber = source.ReadFieldHeader()) > 0)
            {
                switch (fieldNumber)
                {
                    case 1:
                        {
                            var newKey = source.ReadString();
                            if (newKey != null) key = newKey;
                        }
                        break;
                    case 2:
                        {
                            // Works on the local value instead of an object field, using the same
                            // reuse-or-create rule as the class readers.
                            global::System.Collections.Generic.Dictionary<string, string> oldVal = value;
                            var oldValOrDefault = oldVal;
                            if (oldVal == null) oldVal = new global::System.Collections.Generic.Dictionary<string, string>();
                            int newFieldNumber = source.FieldNumber;
                            do
                            {
                                var __token = global::ProtoBuf.ProtoReader.StartSubItem(source);
                                // Each inner entry is read as a string pair and added with
                                // ICollection.Add, so a repeated inner key throws here as well.
                                var __pair = Read(default(global::System.Collections.Generic.KeyValuePair<string, string>), source);
                                global::ProtoBuf.ProtoReader.EndSubItem(__token, source);
                                ((global::System.Collections.Generic.ICollection<global::System.Collections.Generic.KeyValuePair<string, string>>)oldVal).Add(__pair);
                            } while (source.TryReadFieldHeader(newFieldNumber));
                            // On the first run, value was null, so the new dictionary is kept. On
                            // later runs, value already points to it and it was filled in place.
                            var newVal = object.ReferenceEquals(oldVal, oldValOrDefault) ? null : oldVal;
                            if (newVal != null) value = newVal;
                        }
                        break;
                    default:
                        source.SkipField();
                        break;
                }
            }

            // The value stays null when no field 2 appeared, which is the usual case for an empty
            // inner dictionary.
            item = new global::System.Collections.Generic.KeyValuePair<string, global::System.Collections.Generic.Dictionary<string, string>>(key, value);
            return item;
        }

        /// <summary>
        /// The key is written only when it is non-null, but the bool is always written, even when
        /// false. The value therefore always appears on the wire.
        /// </summary>
        private static void Write(global::System.Collections.Generic.KeyValuePair<string, bool> obj, global::ProtoBuf.ProtoWriter dest)
        {
            string key = obj.Key;
            if (key != null)
            {
                global::ProtoBuf.ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.String, dest);
                global::ProtoBuf.ProtoWriter.WriteString(key, dest);
            }

            bool value = obj.Value;
            // Varint encoding puts true or false in a single byte after the header.
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(2, global::ProtoBuf.WireType.Variant, dest);
            global::ProtoBuf.ProtoWriter.WriteBoolean(value, dest);
        }

        /// <summary>
        /// Starts from the given pair. When no field 2 is present, the value stays as passed in,
        /// which is false for a default pair.
        /// </summary>
        private static global::System.Collections.Generic.KeyValuePair<string, bool> Read(global::System.Collections.Generic.KeyValuePair<string, bool> item, global::ProtoBuf.ProtoReader source)
        {
            string key = item.Key;
            bool value = item.Value;

            int fieldNumber;
            while ((fieldNumber = source.ReadFieldHeader()) > 0)
            {
                switch (fieldNumber)
                {
                    case 1:
                        {
                            var newKey = source.ReadString();
                            if (newKey != null) key = newKey;
                        }
                        break;
                    case 2:
                        // Each occurrence overwrites the value, so the last one read wins.
                        value = source.ReadBoolean();
                        break;
                    default:
                        source.SkipField();
                        break;
                }
            }

            item = new global::System.Collections.Generic.KeyValuePair<string, bool>(key, value);
            return item;
        }

        /// <summary>
        /// The key is left out when it is null, but the int value is always written, including 0.
        /// </summary>
        private static void Write(global::System.Collections.Generic.KeyValuePair<string, int> obj, global::ProtoBuf.ProtoWriter dest)
        {
            string key = obj.Key;
            if (key != null)
            {
                global::ProtoBuf.ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.String, dest);
                global::ProtoBuf.ProtoWriter.WriteString(key, dest);
            }

            int value = obj.Value;
            // The value is written as a plain varint, not a zigzag one. Under the protobuf
            // encoding, a negative number such as -1 is sign-extended and takes ten bytes, while 1
            // takes one.
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(2, global::ProtoBuf.WireType.Variant, dest);
            global::ProtoBuf.ProtoWriter.WriteInt32(value, dest);
        }

        /// <summary>
        /// Keeps the incoming value when field 2 is absent, so a default pair reads back with 0.
        /// </summary>
        private static global::System.Collections.Generic.KeyValuePair<string, int> Read(global::System.Collections.Generic.KeyValuePair<string, int> item, global::ProtoBuf.ProtoReader source)
        {
            string key = item.Key;
            int value = item.Value;

            int fieldNumber;
            while ((fieldNumber = source.ReadFieldHeader()) > 0)
            {
                switch (fieldNumber)
                {
                    case 1:
                        {
                            var newKey = source.ReadString();
                            if (newKey != null) key = newKey;
                        }
                        break;
                    case 2:
                        // Repeated field 2 records overwrite one another, so the last value wins.
                        value = source.ReadInt32();
                        break;
                    default:
                        source.SkipField();
                        break;
                }
            }

            item = new global::System.Collections.Generic.KeyValuePair<string, int>(key, value);
            return item;
        }

        /// <summary>
        /// The key is omitted when it is null, while the float is always written, even 0f.
        /// </summary>
        private static void Write(global::System.Collections.Generic.KeyValuePair<string, float> obj, global::ProtoBuf.ProtoWriter dest)
        {
            string key = obj.Key;
            if (key != null)
            {
                global::ProtoBuf.ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.String, dest);
                global::ProtoBuf.ProtoWriter.WriteString(key, dest);
            }

            float value = obj.Value;
            // Fixed32 stores the float as four little-endian bytes with no length prefix.
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(2, global::ProtoBuf.WireType.Fixed32, dest);
            global::ProtoBuf.ProtoWriter.WriteSingle(value, dest);
        }

        /// <summary>
        /// When the input has no field 2, the passed-in value is kept, which is 0f for a default
        /// pair.
        /// </summary>
        private static global::System.Collections.Generic.KeyValuePair<string, float> Read(global::System.Collections.Generic.KeyValuePair<string, float> item, global::ProtoBuf.ProtoReader source)
        {
            string key = item.Key;
            float value = item.Value;

            int fieldNumber;
            while ((fieldNumber = source.ReadFieldHeader()) > 0)
            {
                switch (fieldNumber)
                {
                    case 1:
                        {
                            var newKey = source.ReadString();
                            if (newKey != null) key = newKey;
                        }
                        break;
                    case 2:
                        // The last field 2 read wins, just as in the other scalar pair readers.
                        value = source.ReadSingle();
                        break;
                    default:
                        source.SkipField();
                        break;
                }
            }

            item = new global::System.Collections.Generic.KeyValuePair<string, float>(key, value);
            return item;
        }

        /// <summary>
        /// The key is the type's index in knownTypes, and any unlisted type gets -1. For example,
        /// typeof(SerializedProfile) gives 2, which leads to case 2 in both switches. The match is
        /// on the exact Type, so a derived class is not found.
        /// </summary>
        protected override int GetKeyImpl(global::System.Type type)
        {
            return global::System.Array.IndexOf(knownTypes, type);
        }

        /// <summary>
        /// The key comes from GetKeyImpl. An unrecognised key writes nothing and returns without an
        /// error.
        /// </summary>
        protected override void Serialize(int key, object value, global::ProtoBuf.ProtoWriter dest)
        {
            switch (key)
            {
                // The class types are cast directly, and their writers then check the runtime type
                // themselves.
                case 0: Write((global::DataProfile.ProtoBufModel.SerializedOptions)value, dest); break;
                case 1: Write((global::DataProfile.ProtoBufModel.SerializedPrimitives)value, dest); break;
                case 2: Write((global::DataProfile.ProtoBufModel.SerializedProfile)value, dest); break;
                // For the struct pairs, this cast unboxes value, so it must hold exactly that
                // KeyValuePair type.
                case 3: Write((global::System.Collections.Generic.KeyValuePair<string, string>)value, dest); break;
                case 4: Write((global::System.Collections.Generic.KeyValuePair<string, global::System.Collections.Generic.Dictionary<string, string>>)value, dest); break;
                case 5: Write((global::System.Collections.Generic.KeyValuePair<string, bool>)value, dest); break;
                case 6: Write((global::System.Collections.Generic.KeyValuePair<string, int>)value, dest); break;
                case 7: Write((global::System.Collections.Generic.KeyValuePair<string, float>)value, dest); break;
                default: return;
            }
        }

        /// <summary>
        /// value is either null or an existing instance to merge into. The returned object is what
        /// the library uses from then on, whether it is the same instance or a new one.
        /// </summary>
        protected override object Deserialize(int key, object value, global::ProtoBuf.ProtoReader source)
        {
            switch (key)
            {
                // Casting null to a class type gives null, and the Read overload then creates the
                // instance when the first field arrives.
                case 0: return Read((global::DataProfile.ProtoBufModel.SerializedOptions)value, source);
                case 1: return Read((global::DataProfile.ProtoBufModel.SerializedPrimitives)value, source);
                case 2: return Read((global::DataProfile.ProtoBufModel.SerializedProfile)value, source);
                // The struct pairs go through helpers because unboxing a null value would throw.
                // The helpers start from a default pair instead.
                case 3: return __Read3(value, source);
                case 4: return __Read4(value, source);
                case 5: return __Read5(value, source);
                case 6: return __Read6(value, source);
                case 7: return __Read7(value, source);
                // For an unrecognised key, nothing is read and null is returned.
                default: return null;
            }
        }
        /// <summary>
        /// A null value starts from a pair with null key and null value, and any other value is
        /// unboxed and used as the starting point. The result is boxed on return.
        /// </summary>
        internal static object __Read3(object value, global::ProtoBuf.ProtoReader source) => value is null ? Read(default(global::System.Collections.Generic.KeyValuePair<string, string>), source) : Read((global::System.Collections.Generic.KeyValuePair<string, string>)value, source);
        /// <summary>
        /// Follows the same null-to-default rule for the pair whose value is a nested string
        /// dictionary. A null value there stays null unless field 2 appears.
        /// </summary>
        internal static object __Read4(object value, global::ProtoBuf.ProtoReader source) => value is null ? Read(default(global::System.Collections.Generic.KeyValuePair<string, global::System.Collections.Generic.Dictionary<string, string>>), source) : Read((global::System.Collections.Generic.KeyValuePair<string, global::System.Collections.Generic.Dictionary<string, string>>)value, source);
        /// <summary>
        /// A null value starts from a pair with a null key and false.
        /// </summary>
        internal static object __Read5(object value, global::ProtoBuf.ProtoReader source) => value is null ? Read(default(global::System.Collections.Generic.KeyValuePair<string, bool>), source) : Read((global::System.Collections.Generic.KeyValuePair<string, bool>)value, source);
        /// <summary>
        /// A null value starts from a pair with a null key and 0.
        /// </summary>
        internal static object __Read6(object value, global::ProtoBuf.ProtoReader source) => value is null ? Read(default(global::System.Collections.Generic.KeyValuePair<string, int>), source) : Read((global::System.Collections.Generic.KeyValuePair<string, int>)value, source);
        /// <summary>
        /// A null value starts from a pair with a null key and 0f.
        /// </summary>
        internal static object __Read7(object value, global::ProtoBuf.ProtoReader source) => value is null ? Read(default(global::System.Collections.Generic.KeyValuePair<string, float>), source) : Read((global::System.Collections.Generic.KeyValuePair<string, float>)value, source);
    }

}

#pragma warning restore CS1591, CS0612, CS3021, IDE1006
