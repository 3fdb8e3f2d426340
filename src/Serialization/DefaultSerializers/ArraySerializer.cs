/*
 * Converts arrays of any rank to and from three formats: a binary stream, object-text nodes and
 * object-bits nodes. Writing walks every index recursively through DumpArray, so the last index
 * varies fastest. One mutable index list is shared down the recursion. Binary output puts each
 * dimension length before the elements, while the node formats carry the shape as nested lists.
 * Reading builds the dimensions first, either from the stream or by measuring the nested lists
 * with GetArrayRankSizes. It then allocates the array and fills it through FillArrayRanks,
 * optionally in parallel tasks when the member carries a matching ParallelDeserializeAttribute.
 * ReadContent fills an array that already exists.
 */
using Ixmeno.ObjectBits;
using Ixmeno.ObjectText;
using Ixmeno.Serialization.Binary;
using Ixmeno.Serialization.ObjectBits;
using Ixmeno.Serialization.ObjectText;
using Ixmeno.IO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Ixmeno.Serialization.Base;

namespace Ixmeno.Serialization.DefaultSerializers
{
    /// <summary>
    /// Default serializer for array types.
    /// </summary>
    [DefaultSerializer]
    public class ArraySerializer : IBinarySerializer, IObjectTextSerializer, IObjectBitsSerializer, IBinaryDeserializer,
        IObjectTextDeserializer, IObjectBitsDeserializer, IObjectTextContentDeserializer, IObjectBitsContentDeserializer
    {
        /// <summary>
        /// IsSubclassOf(typeof(Array)) is true for every concrete array type, such as int[] or
        /// string[,], and false for System.Array itself and for non-array types. CanRead and
        /// CanReadContent use the same test.
        /// </summary>
        public bool CanWrite(Type type)
        {
            return type.IsSubclassOf(typeof(Array));
        }

        /// <summary>
        /// Binary layout: one variable-length length per rank, then the elements in index order.
        /// For an int[2,3], the output is 2, 3, then the elements [0,0], [0,1], [0,2], [1,0],
        /// [1,1], [1,2].
        /// </summary>
        public void Write(BinarySerializer s, BinaryWriter writer, object obj, Type type,
            ProgressTracker progressTracker, MemberInfo member)
        {
            Array array = (Array)obj;

            // Write ranks
            for (int i = 0; i < array.Rank; i++)
            {
                // The lengths must come first because the binary reader has no other way to size
                // the array before reading elements.
                writer.WriteVariableLength((uint)array.GetLength(i));
            }

            // The empty index list is the recursion's starting point; DumpArray appends one index
            // per rank as it descends.
            DumpArray(writer, array, type.GetElementType()!, member, s, new List<int>(), array.Rank, progressTracker);
        }

        /// <summary>
        /// No dimension header is written here; the nesting depth and list counts of the produced
        /// nodes carry the shape.
        /// </summary>
        public void Write(ObjectTextSerializer s, IOTNode node, object obj, Type type,
            ProgressTracker progressTracker, MemberInfo member)
        {
            Array array = (Array)obj;
            DumpArray(node, array, type.GetElementType()!, member, s, new List<int>(), array.Rank, progressTracker);
        }

        /// <summary>
        /// As with text, the shape is carried by nested child nodes, one level per rank.
        /// </summary>
        public void Write(ObjectBitsSerializer s, OBNode node, object obj, Type type, ProgressTracker progressTracker,
            MemberInfo member)
        {
            Array array = (Array)obj;
            DumpArray(node, array, type.GetElementType()!, member, s, new List<int>(), array.Rank, progressTracker);
        }

        public bool CanRead(Type type)
        {
            return type.IsSubclassOf(typeof(Array));
        }

        public object Read(BinarySerializer s, BinaryReader reader, Type type, ProgressTracker progressTracker,
            MemberInfo member)
        {
            // The rank comes from the requested type, not from the stream, so the reader must be
            // given the same array type that was written.
            int arrayRank = type.GetArrayRank();
            int[] dimensions = new int[arrayRank];
            long totalLength = 1;
            for (int i = 0; i < arrayRank; i++)
            {
                uint length = reader.ReadVariableLengthUInt32();
                // A length above int.MaxValue cannot be passed to Array.CreateInstance, so it is
                // rejected before the cast below.
                if (length > int.MaxValue)
                    throw new DeserializeException($"Array dimension size {length} for rank {i} is out of range.");
                // The running product stays in a long and is checked after each multiply. Because
                // it never exceeds Array.MaxLength before the next multiply by a value at most
                // int.MaxValue, it cannot overflow. A zero length makes the product zero for the
                // remaining ranks.
                totalLength *= length;
                if (totalLength > Array.MaxLength)
                    throw new DeserializeException($"Array element count exceeds the maximum array length {Array.MaxLength}.");
                dimensions[i] = (int)length;
            }
            Type elementType = type.GetElementType()!;
            Array arr = Array.CreateInstance(elementType, dimensions);
            // Elements are then read in the same order the binary DumpArray wrote them.
            FillArrayRanks(arr, elementType, member, s, reader, new List<int>(), dimensions, progressTracker);
            return arr;
        }

        public object Read(ObjectTextSerializer s, IOTNode node, Type type, ProgressTracker progressTracker,
            MemberInfo member)
        {
            // The outermost node must be a list even for a one-rank array.
            if (node is not OTListNode listNode)
                throw new DeserializeException("Cannot read array from non-List node at path \"" + node.PathWithFile +
                                               "\".");
            int arrayRank = type.GetArrayRank();
            int[] dimensions = new int[arrayRank];
            for (int i = 0; i < arrayRank; i++)
            {
                // -1 marks a rank whose length has not been seen yet; GetArrayRankSizes sets it
                // from the first list found at that depth.
                dimensions[i] = -1;
            }
            GetArrayRankSizes(listNode, 0, arrayRank, dimensions);

            List<Task>? tasks = null;
            ParallelDeserializeAttribute? pDeserializeAttr = member == null
                ? null
                : member.GetCustomAttribute<ParallelDeserializeAttribute>();
            // Parallel reading is used only when the declaring member has the attribute and the
            // attribute accepts this serializer's runtime type. A null member always means
            // sequential reading.
            if (pDeserializeAttr != null && pDeserializeAttr.AppliesToSerializer(s.GetType()))
                tasks = new List<Task>();

            Type elementType = type.GetElementType()!;
            // Ranks below an empty list were never measured (-1): they are empty too.
            Array arr = Array.CreateInstance(elementType, Array.ConvertAll(dimensions, d => Math.Max(d, 0)));
            // In parallel mode the tracker is withheld from the fill so that progress is counted
            // once per finished task below, instead of per rank.
            FillArrayRanks(arr, elementType, member, s, listNode, new List<int>(), arrayRank,
                tasks == null ? progressTracker : null, tasks);
            if (tasks != null)
            {
                if (progressTracker != null)
                {
                    using (progressTracker.BeginSubOperation(tasks.Count, null, 1f))
                    {
                        // Each pass waits for any task, then removes it and advances progress by
                        // one. This makes the sub-operation of tasks.Count units complete exactly
                        // when every task is done.
                        while (tasks.Count > 0)
                        {
                            int curTask = Task.WaitAny(tasks.ToArray());
                            // WaitAny does not surface a faulted task's exception; Wait on the
                            // finished task rethrows it, wrapped in an AggregateException.
                            tasks[curTask].Wait();
                            tasks.RemoveAt(curTask);
                            progressTracker.IncreaseProgress(1f);
                        }
                    }
                }
                else
                {
                    // Without a tracker, all tasks are awaited at once; any faults surface
                    // together in one AggregateException.
                    Task.WaitAll(tasks.ToArray());
                }
            }
            return arr;
        }

        public object Read(ObjectBitsSerializer s, OBNode node, Type type, ProgressTracker progressTracker,
            MemberInfo member)
        {
            // An Unset node is accepted alongside ChildList at the top level, as it is in every
            // deeper rank checked by FillArrayRanks.
            if (node.NodeType != OBNodeType.ChildList && node.NodeType != OBNodeType.Unset)
                throw new DeserializeException("Cannot read array from non-List/Unset node.");
		    
            int arrayRank = type.GetArrayRank();
            int[] dimensions = new int[arrayRank];
            for (int i = 0; i < arrayRank; i++)
            {
                dimensions[i] = -1;
            }
            // Measures the shape the same way as the text Read, rejecting ragged nesting.
            GetArrayRankSizes(node, 0, arrayRank, dimensions);
		    
            List<Task>? tasks = null;
            ParallelDeserializeAttribute? pDeserializeAttr = member == null
                ? null
                : member.GetCustomAttribute<ParallelDeserializeAttribute>();
            // Parallel mode follows the same rule as the text Read.
            if (pDeserializeAttr != null && pDeserializeAttr.AppliesToSerializer(s.GetType()))
                tasks = new List<Task>();
            
            Type elementType = type.GetElementType()!;
            // Ranks below an empty list were never measured (-1): they are empty too.
            Array arr = Array.CreateInstance(elementType, Array.ConvertAll(dimensions, d => Math.Max(d, 0)));
            // The tracker is again withheld from the fill when tasks are collected, and the wait
            // loop below mirrors the text Read.
            FillArrayRanks(arr, elementType, member, s, node, new List<int>(), arrayRank,
                tasks == null ? progressTracker : null, tasks);
            if (tasks != null)
            {
                if (progressTracker != null)
                {
                    using (progressTracker.BeginSubOperation(tasks.Count, null, 1f))
                    {
                        while (tasks.Count > 0)
                        {
                            int curTask = Task.WaitAny(tasks.ToArray());
                            tasks[curTask].Wait();
                            tasks.RemoveAt(curTask);
                            progressTracker.IncreaseProgress(1f);
                        }
                    }
                }
                else
                {
                    Task.WaitAll(tasks.ToArray());
                }
            }
            return arr;
        }

        public bool CanReadContent(Type type)
        {
            return type.IsSubclassOf(typeof(Array));
        }

        /// <summary>
        /// Fills the caller's existing array without measuring the nodes first. A shape mismatch is
        /// instead caught rank by rank in FillArrayRanks, which compares each list count with
        /// arr.GetLength.
        /// </summary>
        public void ReadContent(ObjectTextSerializer s, IOTNode node, object obj, Type type,
            ProgressTracker progressTracker, MemberInfo member)
        {
            if (node is not OTListNode listNode)
                throw new DeserializeException("Cannot read array from non-List node at path \"" + node.PathWithFile + "\".");

            List<Task>? tasks = null;
            ParallelDeserializeAttribute? pDeserializeAttr = member == null
                ? null
                : member.GetCustomAttribute<ParallelDeserializeAttribute>();
            if (pDeserializeAttr != null && pDeserializeAttr.AppliesToSerializer(s.GetType()))
                tasks = new List<Task>();

            Array arr = (Array)obj;
            // The rank comes from the existing array rather than from type.
            FillArrayRanks(arr, type.GetElementType()!, member, s, listNode, new List<int>(), arr.Rank,
                tasks == null ? progressTracker : null, tasks);
            if (tasks != null)
            {
                if (progressTracker != null)
                {
                    using (progressTracker.BeginSubOperation(tasks.Count, null, 1f))
                    {
                        while (tasks.Count > 0)
                        {
                            int curTask = Task.WaitAny(tasks.ToArray());
                            tasks[curTask].Wait();
                            tasks.RemoveAt(curTask);
                            progressTracker.IncreaseProgress(1f);
                        }
                    }
                }
                else
                {
                    Task.WaitAll(tasks.ToArray());
                }
            }
        }

        /// <summary>
        /// Bits counterpart of the text ReadContent. It fills the given array in place and relies
        /// on FillArrayRanks to reject a child count that differs from the array's length at that
        /// rank.
        /// </summary>
        public void ReadContent(ObjectBitsSerializer s, OBNode node, object obj, Type type,
            ProgressTracker progressTracker, MemberInfo member)
        {
            if (node.NodeType != OBNodeType.ChildList && node.NodeType != OBNodeType.Unset)
                throw new DeserializeException("Cannot read array from non-List/Unset node.");
		    
            List<Task>? tasks = null;
            ParallelDeserializeAttribute? pDeserializeAttr = member == null
                ? null
                : member.GetCustomAttribute<ParallelDeserializeAttribute>();
            if (pDeserializeAttr != null && pDeserializeAttr.AppliesToSerializer(s.GetType()))
                tasks = new List<Task>();
            
            Array arr = (Array)obj;
            FillArrayRanks(arr, type.GetElementType()!, member, s, node, new List<int>(), arr.Rank,
                tasks == null ? progressTracker : null, tasks);
            if (tasks != null)
            {
                if (progressTracker != null)
                {
                    using (progressTracker.BeginSubOperation(tasks.Count, null, 1f))
                    {
                        while (tasks.Count > 0)
                        {
                            int curTask = Task.WaitAny(tasks.ToArray());
                            tasks[curTask].Wait();
                            tasks.RemoveAt(curTask);
                            progressTracker.IncreaseProgress(1f);
                        }
                    }
                }
                else
                {
                    Task.WaitAll(tasks.ToArray());
                }
            }
        }

        /// <summary>
        /// Recursion depth equals curIndices.Count. Each level handles one rank, and a full index
        /// set writes one element.
        /// </summary>
        private static void DumpArray(IOTNode curNode, Array a, Type elementType, MemberInfo member,
            ObjectTextSerializer serializer, List<int> curIndices, int numRanks, ProgressTracker? pt)
        {
            if (curIndices.Count == numRanks)
            {
                // ToArray copies the current indices, because the list keeps changing as the loops
                // continue. A null element is passed on to the serializer as is.
                serializer.Write(curNode, a.GetValue(curIndices.ToArray())!, elementType, member: member,
                    progressTracker: pt);
                return;
            }

            // The current node is turned into a list node whose entry count equals this rank's
            // length; each entry then receives one sub-array or element.
            OTListNode curListNode =
                OTListNode.Replace(curNode, a.GetLength(curIndices.Count));
            // The sub-operation counts this dimension's length, one unit per item.
            using (pt?.BeginSubOperation(a.GetLength(curIndices.Count)))
            {
                // The placeholder slot is overwritten with i on each pass. It is removed after the
                // loop, so the caller sees the list at its original length.
                curIndices.Add(0);
                for (int i = 0; i < a.GetLength(curIndices.Count - 1); i++)
                {
                    IOTNode nextNode = curListNode[i];
                    curIndices[^1] = i;
                    DumpArray(nextNode, a, elementType, member, serializer, curIndices, numRanks, pt);
                }
                curIndices.RemoveAt(curIndices.Count - 1);
            }
        }
	    
        /// <summary>
        /// Child nodes are appended in index order. That order alone maps each child back to its
        /// index when FillArrayRanks reads it.
        /// </summary>
        private static void DumpArray(OBNode curNode, Array a, Type elementType, MemberInfo member,
            ObjectBitsSerializer serializer, List<int> curIndices, int numRanks, ProgressTracker? pt)
        {
            if (curIndices.Count == numRanks)
            {
                serializer.Write(curNode, a.GetValue(curIndices.ToArray())!, elementType, member: member,
                    progressTracker: pt);
                return;
            }

            using (pt?.BeginSubOperation(a.GetLength(curIndices.Count)))
            {
                curIndices.Add(0);
                for (int i = 0; i < a.GetLength(curIndices.Count - 1); i++)
                {
                    OBNode childNode = new OBNode();
                    curNode.AddChild(childNode);
                    curIndices[^1] = i;
                    DumpArray(childNode, a, elementType, member, serializer, curIndices, numRanks, pt);
                }
                curIndices.RemoveAt(curIndices.Count - 1);
            }
        }

        /// <summary>
        /// Elements are written back to back with no separators or per-rank markers. The reader
        /// depends solely on the dimension header and on matching element serializers.
        /// </summary>
        private static void DumpArray(BinaryWriter writer, Array a, Type elementType, MemberInfo member,
            BinarySerializer serializer, List<int> curIndices, int numRanks, ProgressTracker? pt)
        {
            if (curIndices.Count == numRanks)
            {
                serializer.Write(writer, a.GetValue(curIndices.ToArray())!, elementType, member: member,
                    progressTracker: pt);
                return;
            }

            using (pt?.BeginSubOperation(a.GetLength(curIndices.Count)))
            {
                curIndices.Add(0);
                for (int i = 0; i < a.GetLength(curIndices.Count - 1); i++)
                {
                    curIndices[^1] = i;
                    DumpArray(writer, a, elementType, member, serializer, curIndices, numRanks, pt);
                }
                curIndices.RemoveAt(curIndices.Count - 1);
            }
        }

        /// <summary>
        /// Walks every list at every depth, not just the first branch, and records each rank's
        /// count in curSizes. For example, [[1,2],[3,4]] for a two-rank array gives {2,2}.
        /// [[1,2],[3]] throws, because rank 1 is first set to 2 and then sees 1.
        /// </summary>
        private static void GetArrayRankSizes(OTListNode curNode, int curRank, int numRanks, int[] curSizes)
        {
            if (curSizes[curRank] != -1 && curNode.Count != curSizes[curRank])
                throw new DeserializeException(
                    $"Array size mismatch at node at path \"{curNode.PathWithFile}\" for rank {curRank}.");
            curSizes[curRank] = curNode.Count;

            // At the last rank the entries are elements, so they are not descended into or checked
            // for list type.
            if (curRank < numRanks - 1)
            {
                // If this list is empty, the loop does not run and deeper ranks stay -1, which the
                // callers clamp to 0.
                foreach (IOTListedNode node in curNode)
                {
                    if (node is not OTListNode listNode)
                        throw new DeserializeException("Cannot read array from non-List node at path \"" +
                            curNode.PathWithFile + "\".");

                    GetArrayRankSizes(listNode, curRank + 1, numRanks, curSizes);
                }
            }
        }

        /// <summary>
        /// Bits version of the same measurement. It requires ChildList for every nested level,
        /// while the top-level node may also be Unset.
        /// </summary>
        private static void GetArrayRankSizes(OBNode curNode, int curRank, int numRanks, int[] curSizes)
        {
            if (curSizes[curRank] != -1 && curNode.ChildCount != curSizes[curRank])
                throw new DeserializeException($"Array size mismatch for rank {curRank}.");
            curSizes[curRank] = curNode.ChildCount;

            if (curRank < numRanks - 1)
            {
                foreach (OBNode childNode in curNode)
                {
                    if (childNode.NodeType != OBNodeType.ChildList)
                        throw new DeserializeException("Cannot read array from non-List node.");

                    GetArrayRankSizes(childNode, curRank + 1, numRanks, curSizes);
                }
            }
        }

        /// <summary>
        /// Mirrors DumpArray. It descends one rank per list level and deserializes each element
        /// into a.SetValue at the accumulated indices. It is shared by Read and ReadContent.
        /// </summary>
        private static void FillArrayRanks(Array a, Type elementType, MemberInfo member,
            ObjectTextSerializer serializer, IOTNode curNode, List<int> curIndices, int numRanks,
            ProgressTracker? pt, List<Task>? tasks)
        {
            if (curIndices.Count == numRanks)
            {
                if (tasks != null)
                {
                    // The closure needs its own copy, because curIndices is mutated as soon as
                    // this call returns.
                    int[] indices = curIndices.ToArray();
                    // The caller's current operation state is captured here on the calling thread
                    // and re-entered inside the task. The element read therefore runs under a
                    // state derived from the parent operation.
                    SerialState parentState = new SerialState(SerialState.CurrentOperation);
                    // Tasks read with no progress tracker; the caller advances progress as each
                    // one completes.
                    tasks.Add(Task.Run(() =>
                    {
                        using (SerialState.BeginOperation(parentState))
                            a.SetValue(serializer.Read(curNode, elementType, member: member), indices);
                    }));
                }
                else
                {
                    a.SetValue(serializer.Read(curNode, elementType, member: member, progressTracker: pt), curIndices.ToArray());
                }
                return;
            }

            if (curNode is not OTListNode listNode)
                throw new DeserializeException("Cannot read array from non-List node at path \"" +
                    curNode.PathWithFile + "\".");
            // For Read this always holds after GetArrayRankSizes. For ReadContent it is the only
            // check that the existing array matches the nodes.
            if (listNode.Count != a.GetLength(curIndices.Count))
                throw new DeserializeException(
                    $"List length {listNode.Count} at path \"{listNode.PathWithFile}\" does not match expected array dimension size {a.GetLength(curIndices.Count)}.");
            using (pt?.BeginSubOperation(listNode.Count))
            {
                curIndices.Add(0);
                for (int i = 0; i < listNode.Count; i++)
                {
                    curIndices[^1] = i;
                    FillArrayRanks(a, elementType, member, serializer, listNode[i], curIndices, numRanks, pt, tasks);
                }
                curIndices.RemoveAt(curIndices.Count - 1);
            }
        }

        /// <summary>
        /// Bits counterpart of the text fill. Children are taken by position, so child i fills
        /// index i at this rank.
        /// </summary>
        private static void FillArrayRanks(Array a, Type elementType, MemberInfo member,
            ObjectBitsSerializer serializer, OBNode curNode, List<int> curIndices, int numRanks,
            ProgressTracker? pt, List<Task>? tasks)
        {
            if (curIndices.Count == numRanks)
            {
                if (tasks != null)
                {
                    int[] indices = curIndices.ToArray();
                    SerialState parentState = new SerialState(SerialState.CurrentOperation);
                    tasks.Add(Task.Run(() =>
                    {
                        using (SerialState.BeginOperation(parentState))
                            a.SetValue(serializer.Read(curNode, elementType, member: member), indices);
                    }));
                }
                else
                {
                    a.SetValue(serializer.Read(curNode, elementType, member: member, progressTracker: pt),
                        curIndices.ToArray());
                }
                return;
            }

            // An Unset node at any rank passes the type check. It is then held to the same length
            // comparison below.
            if (curNode.NodeType != OBNodeType.ChildList && curNode.NodeType != OBNodeType.Unset)
                throw new DeserializeException("Cannot read array from non-List/Unset node.");
            if (curNode.ChildCount != a.GetLength(curIndices.Count))
                throw new DeserializeException(
                    $"ChildList length {curNode.ChildCount} does not match expected array dimension size {a.GetLength(curIndices.Count)}.");

            using (pt?.BeginSubOperation(curNode.ChildCount))
            {
                curIndices.Add(0);
                for (int i = 0; i < curNode.ChildCount; i++)
                {
                    curIndices[^1] = i;
                    FillArrayRanks(a, elementType, member, serializer, curNode[i], curIndices, numRanks, pt, tasks);
                }
                curIndices.RemoveAt(curIndices.Count - 1);
            }
        }

        /// <summary>
        /// Takes the dimensions read from the stream instead of a.GetLength; the two are equal
        /// since the array was created from them.
        /// </summary>
        private static void FillArrayRanks(Array a, Type elementType, MemberInfo member,
            BinarySerializer serializer, BinaryReader reader, List<int> curIndices, int[] dimensions, ProgressTracker? pt)
        {
            if (curIndices.Count == dimensions.Length)
            {
                // Each element is read from the stream in the same index order used by the binary
                // DumpArray. Any mismatch in element encoding shifts all later reads.
                a.SetValue(serializer.Read(reader, elementType, member: member, progressTracker: pt),
                    curIndices.ToArray());
                return;
            }

            using (pt?.BeginSubOperation(dimensions[curIndices.Count]))
            {
                curIndices.Add(0);
                for (int i = 0; i < dimensions[curIndices.Count - 1]; i++)
                {
                    curIndices[^1] = i;
                    FillArrayRanks(a, elementType, member, serializer, reader, curIndices, dimensions, pt);
                }
                curIndices.RemoveAt(curIndices.Count - 1);
            }
        }
    }
}
