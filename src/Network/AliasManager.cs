using System;
using System.Collections.Generic;
using System.IO;

namespace Ixmeno.Network
{
	/// <summary>
	/// Manages the creation, receiving, and sending of message aliases.
	/// </summary>
	/// <typeparam name="TData">The type of data associated with aliases.</typeparam>
	public abstract class AliasManager<TData>
	{
		/// <summary>
		/// Gets the size in bytes of alias information
		/// sent with the messages.
		/// </summary>
		public abstract int AliasByteLength { get; }
		
		/// <summary>
		/// Reads the data for a given message from the
		/// specified reader.
		/// </summary>
		/// <param name="reader">The reader to use.</param>
		/// <param name="messengerID">The messenger ID of the connection the data is from.</param>
		/// <returns>The data that was read.</returns>
		public abstract TData Read(BinaryReader reader, MessengerID messengerID);
		
		/// <summary>
		/// Writes the data for a given message to the
		/// specified writer.
		/// </summary>
		/// <param name="writer">The writer to use.</param>
		/// <param name="data">The data to write.</param>
		/// <param name="messengerID">The messenger ID of the connection the data will be sent to.</param>
		/// <param name="mode">Used to modify the transmit mode when aliases are present.</param>
		public abstract void Write(BinaryWriter writer, TData data, MessengerID messengerID, ref TransmitMode mode);
		
		/// <summary>
		/// Creates a new alias manager with the specified alias size.
		/// </summary>
		/// <param name="aliasSize">The alias size to use.</param>
		/// <param name="writeData">The method to write the data.</param>
		/// <param name="readData">The method to read the data.</param>
		/// <returns>An AliasManager with the specified alias size.</returns>
		public static AliasManager<TData> Create(AliasSize aliasSize, Action<BinaryWriter, TData> writeData, Func<BinaryReader, TData> readData)
		{
			// Each alias size maps to its own class, so the width of every alias on the wire is
			// fixed when the manager is created. Both ends of a connection must choose the same
			// size, or reads fall out of step with writes.
			switch (aliasSize)
			{
				// No aliasing at all: the full data is written with every message and the transmit
				// mode is left unchanged.
				case AliasSize.None: return new AliasManager0<TData>(writeData, readData);
				case AliasSize.Bits8: return new AliasManager8<TData>(writeData, readData);
				case AliasSize.Bits16: return new AliasManager16<TData>(writeData, readData);
				case AliasSize.Bits32: return new AliasManager32<TData>(writeData, readData);
				// Any enum value without a matching class fails here, at creation, rather than on
				// the first message.
				default: throw new NotSupportedException($"The specified alias size {aliasSize} is not supported.");
			}
		}
	}
	
	/// <summary>
	/// An alias manager with no alias size.
	/// </summary>
	/// <typeparam name="TData">The type of data associated with aliases.</typeparam>
	public class AliasManager0<TData> : AliasManager<TData>
	{
		/// <summary>
		/// Gets the size in bytes of alias information
		/// sent with the messages.
		/// </summary>
		public override int AliasByteLength => 0;
		
		/// <summary>
		/// Instantiates an alias manager using the specified alias size.
		/// </summary>
		/// <param name="writeData">The method to write the data.</param>
		/// <param name="readData">The method to read the data.</param>
		/// <exception cref="ArgumentNullException">writeData and/or readData is null.</exception>
		public AliasManager0(Action<BinaryWriter, TData> writeData, Func<BinaryReader, TData> readData)
		{
			// The delegates are checked once here so that Read and Write can call them without
			// checking again.
			if (writeData == null) throw new ArgumentNullException(nameof(writeData));
			if (readData == null) throw new ArgumentNullException(nameof(readData));
			
			this._writeData = writeData;
			this._readData = readData;
		}
		
		/// <summary>
		/// Reads the data for a given message from the
		/// specified reader.
		/// </summary>
		/// <param name="reader">The reader to use.</param>
		/// <param name="messengerID">The messenger ID of the connection the data is from.</param>
		/// <returns>The data that was read.</returns>
		/// <exception cref="ArgumentNullException">reader is null.</exception>
		public override TData Read(BinaryReader reader, MessengerID messengerID)
		{
			if (reader == null) throw new ArgumentNullException(nameof(reader));
			// The messenger ID is not used, because this manager keeps no per-connection state.
			return this._readData(reader);
		}
		
		/// <summary>
		/// Writes the data for a given message to the
		/// specified writer.
		/// </summary>
		/// <param name="writer">The writer to use.</param>
		/// <param name="data">The data to write.</param>
		/// <param name="messengerID">The messenger ID of the connection the data will be sent to.</param>
		/// <param name="mode">Used to modify the transmit mode when aliases are present.</param>
		/// <exception cref="ArgumentNullException">writer is null.</exception>
		public override void Write(BinaryWriter writer, TData data, MessengerID messengerID, ref TransmitMode mode)
		{
			if (writer == null) throw new ArgumentNullException(nameof(writer));
			// Writes the full data every time and never touches mode, so the caller's transmit
			// mode is kept.
			this._writeData(writer, data);
		}
		
		// Constants
		private readonly Action<BinaryWriter, TData> _writeData;
		private readonly Func<BinaryReader, TData> _readData;
	}
	
	/// <summary>
	/// An alias manager with an alias size of 16 bits.
	/// </summary>
	/// <typeparam name="TData">The type of data associated with aliases.</typeparam>
	public class AliasManager16<TData> : AliasManager<TData>
	{
		/// <summary>
		/// Gets the size in bytes of alias information
		/// sent with the messages.
		/// </summary>
		public override int AliasByteLength => 2;
		
		/// <summary>
		/// Instantiates an alias manager with an alias size of 16 bits.
		/// </summary>
		/// <param name="writeData">The method to write the data.</param>
		/// <param name="readData">The method to read the data.</param>
		/// <exception cref="ArgumentNullException">writeData and/or readData is null.</exception>
		public AliasManager16(Action<BinaryWriter, TData> writeData, Func<BinaryReader, TData> readData)
		{
			if (writeData == null) throw new ArgumentNullException(nameof(writeData));
			if (readData == null) throw new ArgumentNullException(nameof(readData));
			
			this._writeData = writeData;
			this._readData = readData;
		}
		
		/// <summary>
		/// Reads the data for a given message from the
		/// specified reader.
		/// </summary>
		/// <param name="reader">The reader to use.</param>
		/// <param name="messengerID">The messenger ID of the connection the data is from.</param>
		/// <returns>The data that was read.</returns>
		/// <exception cref="ArgumentNullException">reader is null.</exception>
		public override TData Read(BinaryReader reader, MessengerID messengerID)
		{
			if (reader == null) throw new ArgumentNullException(nameof(reader));
			// Alias tables are kept per connection, because each remote end defines its own
			// numbering. A connection gets an empty table the first time it is seen, on either the
			// read or the write side.
			if (!this._connections.TryGetValue(messengerID, out var aliasInfo))
			{
				this._connections.Add(messengerID, aliasInfo = new AliasInfo());
			}
			
			// The nested reader needs the manager in order to reach the readData delegate for
			// definitions.
			return aliasInfo.ReadData(reader, this);
		}
		
		/// <summary>
		/// Writes the data for a given message to the
		/// specified writer.
		/// </summary>
		/// <param name="writer">The writer to use.</param>
		/// <param name="data">The data to write.</param>
		/// <param name="messengerID">The messenger ID of the connection the data will be sent to.</param>
		/// <param name="mode">Used to modify the transmit mode when aliases are present.</param>
		/// <exception cref="ArgumentNullException">writer is null.</exception>
		public override void Write(BinaryWriter writer, TData data, MessengerID messengerID, ref TransmitMode mode)
		{
			if (writer == null) throw new ArgumentNullException(nameof(writer));
			// The write side shares the same per-connection entry as the read side. One AliasInfo
			// holds both the local and the remote tables for a connection.
			if (!this._connections.TryGetValue(messengerID, out var aliasInfo))
			{
				this._connections.Add(messengerID, aliasInfo = new AliasInfo());
			}
			
			aliasInfo.WriteData(writer, data, ref mode, this);
		}
		
		// Private Types
		private class AliasInfo
		{
			public TData ReadData(BinaryReader reader, AliasManager16<TData> manager)
			{
				// Every message starts with a 16-bit value. ushort.MaxValue (65535) is reserved as
				// the marker for a definition, so normal aliases only range from 0 to 65534.
				var alias = reader.ReadUInt16();
				
				// Normal alias?
				if (alias != ushort.MaxValue)
				{
					// A reference to an alias that was never defined is treated as corrupt input.
					// The sender marks definitions reliable so that, in normal use, a definition
					// arrives before it is referenced.
					if (!this._remoteAliases.TryGetValue(alias, out var known)) throw new InvalidDataException($"The alias {alias} has not been defined by the remote connection.");
					return known;
				}
				
				// Extended alias
				alias = reader.ReadUInt16();
				var data = manager._readData(reader);
				// The indexer overwrites on purpose. When the sender evicts an alias and reuses
				// its number for new data, the redefinition replaces the old mapping.
				this._remoteAliases[alias] = data;
				return data;
			}
			
			public void WriteData(BinaryWriter writer, TData data, ref TransmitMode mode, AliasManager16<TData> manager)
			{
				// Known data costs only the 2-byte alias on the wire. Moving the node to the front
				// marks it as most recently used, which protects it from eviction.
				if (this._localAliases.TryGetValue(data, out var link))
				{
					writer.Write(link.Value.Key);
					this._localLRU.Remove(link);
					this._localLRU.AddFirst(link);
					return;
				}
				
				ushort alias;
				// New numbers are handed out in order, 0, 1, 2 and so on, while the table has
				// room. With 65535 entries, numbers 0 to 65534 are all in use, and from then on
				// the least recently used entry is reused.
				if (this._localAliases.Count < ushort.MaxValue)
				{
					alias = (ushort)this._localAliases.Count;
				}
				else
				{
					// The tail of the list is the least recently used entry. Its number is taken
					// over and its data loses its alias, so that data will be redefined if it is
					// sent again.
					link = this._localLRU.Last;
					this._localLRU.RemoveLast();
					alias = link.Value.Key;
					this._localAliases.Remove(link.Value.Value);
				}
				
				// The list holds each alias and its data together. This lets eviction find the
				// dictionary key to remove from the list node alone.
				link = this._localLRU.AddFirst(new KeyValuePair<ushort, TData>(alias, data));
				this._localAliases.Add(data, link);
				
				// The definition is written as the marker, the alias and the full data. That is 4
				// bytes of header before the payload at this size.
				writer.Write(ushort.MaxValue);
				writer.Write(alias);
				manager._writeData(writer, data);
				// A definition must reach the remote end, or later messages that use only the
				// alias will fail to resolve there. The caller's mode is therefore raised to
				// reliable.
				mode = TransmitMode.Reliable;
			}
			
			// Constants
			private readonly Dictionary<ushort, TData> _remoteAliases = new Dictionary<ushort, TData>();
			/// <summary>
			/// Maps local data to its list node. TData must have equality and hashing that fit its
			/// use as a dictionary key.
			/// </summary>
			private readonly Dictionary<TData, LinkedListNode<KeyValuePair<ushort, TData>>> _localAliases = new Dictionary<TData, LinkedListNode<KeyValuePair<ushort, TData>>>();
			/// <summary>
			/// The front of the list is the most recently used entry and the back is the least
			/// recently used.
			/// </summary>
			private readonly LinkedList<KeyValuePair<ushort, TData>> _localLRU = new LinkedList<KeyValuePair<ushort, TData>>();
		}
		
		// Constants
		private readonly Action<BinaryWriter, TData> _writeData;
		private readonly Func<BinaryReader, TData> _readData;
		/// <summary>
		/// The entry for a connection holds both directions: the remote aliases it defined and the
		/// local aliases sent to it.
		/// </summary>
		private readonly Dictionary<MessengerID, AliasInfo> _connections = new Dictionary<MessengerID, AliasInfo>();
	}

	/// <summary>
	/// An alias manager with an alias size of 32 bits.
	/// </summary>
	/// <typeparam name="TData">The type of data associated with aliases.</typeparam>
	public class AliasManager32<TData> : AliasManager<TData>
	{
		/// <summary>
		/// Gets the size in bytes of alias information
		/// sent with the messages.
		/// </summary>
		public override int AliasByteLength => 4;
		
		/// <summary>
		/// Instantiates an alias manager with an alias size of 32 bits.
		/// </summary>
		/// <param name="writeData">The method to write the data.</param>
		/// <param name="readData">The method to read the data.</param>
		/// <exception cref="ArgumentNullException">writeData and/or readData is null.</exception>
		public AliasManager32(Action<BinaryWriter, TData> writeData, Func<BinaryReader, TData> readData)
		{
			if (writeData == null) throw new ArgumentNullException(nameof(writeData));
			if (readData == null) throw new ArgumentNullException(nameof(readData));
			
			this._writeData = writeData;
			this._readData = readData;
		}
		
		/// <summary>
		/// Reads the data for a given message from the
		/// specified reader.
		/// </summary>
		/// <param name="reader">The reader to use.</param>
		/// <param name="messengerID">The messenger ID of the connection the data is from.</param>
		/// <returns>The data that was read.</returns>
		/// <exception cref="ArgumentNullException">reader is null.</exception>
		public override TData Read(BinaryReader reader, MessengerID messengerID)
		{
			if (reader == null) throw new ArgumentNullException(nameof(reader));
			// Gets the per-connection table, creating it on first contact in the same way as the
			// 16-bit manager.
			if (!this._connections.TryGetValue(messengerID, out var aliasInfo))
			{
				this._connections.Add(messengerID, aliasInfo = new AliasInfo());
			}
			
			return aliasInfo.ReadData(reader, this);
		}
		
		/// <summary>
		/// Writes the data for a given message to the
		/// specified writer.
		/// </summary>
		/// <param name="writer">The writer to use.</param>
		/// <param name="data">The data to write.</param>
		/// <param name="messengerID">The messenger ID of the connection the data will be sent to.</param>
		/// <param name="mode">Used to modify the transmit mode when aliases are present.</param>
		/// <exception cref="ArgumentNullException">writer is null.</exception>
		public override void Write(BinaryWriter writer, TData data, MessengerID messengerID, ref TransmitMode mode)
		{
			if (writer == null) throw new ArgumentNullException(nameof(writer));
			if (!this._connections.TryGetValue(messengerID, out var aliasInfo))
			{
				this._connections.Add(messengerID, aliasInfo = new AliasInfo());
			}
			
			aliasInfo.WriteData(writer, data, ref mode, this);
		}
		
		// Private Types
		private class AliasInfo
		{
			public TData ReadData(BinaryReader reader, AliasManager32<TData> manager)
			{
				// The same protocol as the 16-bit version, with a 4-byte alias. uint.MaxValue is
				// reserved as the definition marker.
				var alias = reader.ReadUInt32();
				
				// Normal alias?
				if (alias != uint.MaxValue)
				{
					if (!this._remoteAliases.TryGetValue(alias, out var known)) throw new InvalidDataException($"The alias {alias} has not been defined by the remote connection.");
					return known;
				}
				
				// Extended alias
				alias = reader.ReadUInt32();
				var data = manager._readData(reader);
				// Overwrites any earlier mapping, so a reused alias number picks up the newest
				// data.
				this._remoteAliases[alias] = data;
				return data;
			}
			
			public void WriteData(BinaryWriter writer, TData data, ref TransmitMode mode, AliasManager32<TData> manager)
			{
				// A reused alias costs 4 bytes and refreshes the entry's place in the LRU order.
				if (this._localAliases.TryGetValue(data, out var link))
				{
					writer.Write(link.Value.Key);
					this._localLRU.Remove(link);
					this._localLRU.AddFirst(link);
					return;
				}
				
				uint alias;
				// Numbers are handed out in order until uint.MaxValue entries exist. After that,
				// the number of the least recently used entry is reused.
				if (this._localAliases.Count < uint.MaxValue)
				{
					alias = (uint)this._localAliases.Count;
				}
				else
				{
					link = this._localLRU.Last;
					this._localLRU.RemoveLast();
					alias = link.Value.Key;
					this._localAliases.Remove(link.Value.Value);
				}
				
				link = this._localLRU.AddFirst(new KeyValuePair<uint, TData>(alias, data));
				this._localAliases.Add(data, link);
				
				// A definition costs 8 bytes of marker and alias before the payload.
				writer.Write(uint.MaxValue);
				writer.Write(alias);
				manager._writeData(writer, data);
				// Raised to reliable so that the definition is not lost before later alias-only
				// messages refer to it.
				mode = TransmitMode.Reliable;
			}
			
			// Constants
			private readonly Dictionary<uint, TData> _remoteAliases = new Dictionary<uint, TData>();
			private readonly Dictionary<TData, LinkedListNode<KeyValuePair<uint, TData>>> _localAliases = new Dictionary<TData, LinkedListNode<KeyValuePair<uint, TData>>>();
			private readonly LinkedList<KeyValuePair<uint, TData>> _localLRU = new LinkedList<KeyValuePair<uint, TData>>();
		}
		
		// Constants
		private readonly Action<BinaryWriter, TData> _writeData;
		private readonly Func<BinaryReader, TData> _readData;
		private readonly Dictionary<MessengerID, AliasInfo> _connections = new Dictionary<MessengerID, AliasInfo>();
	}

	/// <summary>
	/// An alias manager with an alias size of 8 bits.
	/// </summary>
	/// <typeparam name="TData">The type of data associated with aliases.</typeparam>
	public class AliasManager8<TData> : AliasManager<TData>
	{
		/// <summary>
		/// Gets the size in bytes of alias information
		/// sent with the messages.
		/// </summary>
		public override int AliasByteLength => 1;
		
		/// <summary>
		/// Instantiates an alias manager with an alias size of 8 bits.
		/// </summary>
		/// <param name="writeData">The method to write the data.</param>
		/// <param name="readData">The method to read the data.</param>
		/// <exception cref="ArgumentNullException">writeData and/or readData is null.</exception>
		public AliasManager8(Action<BinaryWriter, TData> writeData, Func<BinaryReader, TData> readData)
		{
			if (writeData == null) throw new ArgumentNullException(nameof(writeData));
			if (readData == null) throw new ArgumentNullException(nameof(readData));
			
			this._writeData = writeData;
			this._readData = readData;
		}
		
		/// <summary>
		/// Reads the data for a given message from the
		/// specified reader.
		/// </summary>
		/// <param name="reader">The reader to use.</param>
		/// <param name="messengerID">The messenger ID of the connection the data is from.</param>
		/// <returns>The data that was read.</returns>
		/// <exception cref="ArgumentNullException">reader is null.</exception>
		public override TData Read(BinaryReader reader, MessengerID messengerID)
		{
			if (reader == null) throw new ArgumentNullException(nameof(reader));
			if (!this._connections.TryGetValue(messengerID, out var aliasInfo))
			{
				this._connections.Add(messengerID, aliasInfo = new AliasInfo());
			}
			
			return aliasInfo.ReadData(reader, this);
		}
		
		/// <summary>
		/// Writes the data for a given message to the
		/// specified writer.
		/// </summary>
		/// <param name="writer">The writer to use.</param>
		/// <param name="data">The data to write.</param>
		/// <param name="messengerID">The messenger ID of the connection the data will be sent to.</param>
		/// <param name="mode">Used to modify the transmit mode when aliases are present.</param>
		/// <exception cref="ArgumentNullException">writer is null.</exception>
		public override void Write(BinaryWriter writer, TData data, MessengerID messengerID, ref TransmitMode mode)
		{
			if (writer == null) throw new ArgumentNullException(nameof(writer));
			if (!this._connections.TryGetValue(messengerID, out var aliasInfo))
			{
				this._connections.Add(messengerID, aliasInfo = new AliasInfo());
			}
			
			aliasInfo.WriteData(writer, data, ref mode, this);
		}
		
		// Private Types
		private class AliasInfo
		{
			public TData ReadData(BinaryReader reader, AliasManager8<TData> manager)
			{
				// A single byte leads each message. byte.MaxValue (255) marks a definition, which
				// leaves 0 to 254 for aliases.
				var alias = reader.ReadByte();
				
				// Normal alias?
				if (alias != byte.MaxValue)
				{
					// An undefined alias is rejected as invalid data instead of returning a
					// default value.
					if (!this._remoteAliases.TryGetValue(alias, out var known)) throw new InvalidDataException($"The alias {alias} has not been defined by the remote connection.");
					return known;
				}
				
				// Extended alias
				alias = reader.ReadByte();
				var data = manager._readData(reader);
				// Redefinitions replace the entry, which matches the sender's reuse of evicted
				// numbers.
				this._remoteAliases[alias] = data;
				return data;
			}
			
			public void WriteData(BinaryWriter writer, TData data, ref TransmitMode mode, AliasManager8<TData> manager)
			{
				// A hit costs 1 byte and moves the entry to the front of the LRU list.
				if (this._localAliases.TryGetValue(data, out var link))
				{
					writer.Write(link.Value.Key);
					this._localLRU.Remove(link);
					this._localLRU.AddFirst(link);
					return;
				}
				
				byte alias;
				// Up to 255 distinct values get their own numbers, 0 to 254. The 256th distinct
				// value evicts the least recently used one and takes its number.
				if (this._localAliases.Count < byte.MaxValue)
				{
					alias = (byte)this._localAliases.Count;
				}
				else
				{
					// Removing the least recently used value from the dictionary forces a full
					// definition if that value is sent again.
					link = this._localLRU.Last;
					this._localLRU.RemoveLast();
					alias = link.Value.Key;
					this._localAliases.Remove(link.Value.Value);
				}
				
				link = this._localLRU.AddFirst(new KeyValuePair<byte, TData>(alias, data));
				this._localAliases.Add(data, link);
				
				// A definition here is a marker byte, an alias byte and then the payload.
				writer.Write(byte.MaxValue);
				writer.Write(alias);
				manager._writeData(writer, data);
				// Definitions always go reliable so that the remote table is filled in before the
				// alias is used alone.
				mode = TransmitMode.Reliable;
			}
			
			// Constants
			private readonly Dictionary<byte, TData> _remoteAliases = new Dictionary<byte, TData>();
			private readonly Dictionary<TData, LinkedListNode<KeyValuePair<byte, TData>>> _localAliases = new Dictionary<TData, LinkedListNode<KeyValuePair<byte, TData>>>();
			private readonly LinkedList<KeyValuePair<byte, TData>> _localLRU = new LinkedList<KeyValuePair<byte, TData>>();
		}
		
		// Constants
		private readonly Action<BinaryWriter, TData> _writeData;
		private readonly Func<BinaryReader, TData> _readData;
		private readonly Dictionary<MessengerID, AliasInfo> _connections = new Dictionary<MessengerID, AliasInfo>();
	}
}
