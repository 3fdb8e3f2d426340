/*
 * Adapts the generic path serializer to OT node trees, where the source read and the destination
 * written are both IOTNode values and destination references go through OTSymLink. Paths are
 * looked up relative to a node, null is stored as an OTVoidNode, and a tracking key put to a
 * destination turns it into an OTReferenceNode that points at the tracked node. Methods that
 * replace a destination node take it by ref, so the caller's variable follows the new node in the
 * tree.
 */
using Ixmeno.IO;
using Ixmeno.Logging;
using Ixmeno.ObjectText;
using Ixmeno.Serialization.Base;

namespace Ixmeno.Serialization.ObjectText
{
    /// <summary>
    /// Serializer that can store serialized object instances and their serialized data as OT text.
    /// </summary>   
    public class ObjectTextSerializer : BasePathSerializer<ObjectTextSerializer, IOTNode, IOTNode, OTSymLink, IObjectTextSerializable, IObjectTextSerializer, IObjectTextDeserializer, IObjectTextContentDeserializable, IObjectTextContentDeserializer, ObjectTextConstructorAttribute>
    {
        /// <summary>
        /// Create a new ObjectTextSerializer instance.
        /// </summary>
        /// <param name="registerDefaults">True if all the default serialization rules should be registered when creating this serializer, otherwise false.</param>
        public ObjectTextSerializer(bool registerDefaults = true) : base(registerDefaults) { }

        /// <summary>
        /// Create a new ObjectTextSerializer instance that is initialized with the same serialization rules as the specified base serializer.
        /// </summary>
        /// <param name="baseSerializer">Serializer to copy rules from.</param>
        public ObjectTextSerializer(ObjectTextSerializer baseSerializer) : base(baseSerializer) { }

        /// <summary>
        /// Sources and destinations are named by their path including the file, which is also what
        /// the error messages below quote.
        /// </summary>
        protected override string GetSourceName(IOTNode source)
        {
            return source.PathWithFile;
        }

        protected override string GetDestName(IOTNode dest)
        {
            return dest.PathWithFile;
        }

        protected override bool SourceHasPath(IOTNode source, string path)
        {
            return source.ExistsAtPath(path, false);
        }

        /// <summary>
        /// True as soon as any one of the alias paths exists.
        /// </summary>
        protected override bool SourceHasPaths(IOTNode source, List<string> paths)
        {
            return paths.Any(p => source.ExistsAtPath(p, false));
        }

        protected override void LogSourceInfo(IOTNode source)
        {
            // Logs the node's defining text, then the child names if it is a group node, then the
            // whole text of its file.
            Logger.Log("Source info:\n" + source.GetDefiningText());
            if (source is OTGroupNode groupSource)
            {
                Logger.Log("Available children:");
                foreach (var child in groupSource)
                {
                    Logger.Log("> " + child.Name);
                }
            }
            // Any failure reading the file, including a null file path, is caught and replaced by
            // a short note, so logging never throws.
            try
            {
                Logger.Log("Full source file text:\n" + File.ReadAllText((string)source.FileRoot.FilePath!));
            }
            catch
            {
                Logger.Log("Unable to log full file text.");
            }
        }

        protected override IOTNode GetSourceAtPath(IOTNode source, string path)
        {
            if (source.TryFindAtPath(path, out IOTNode? node, true))
            {
                return node;
            }
            throw new DeserializeException($"Unable to find node at path \"{path}\" relative to \"{source.PathWithFile}\".");
        }

        /// <summary>
        /// With several aliases, the first path in list order that resolves wins. A single path
        /// goes through GetSourceAtPath for its own message, and the failure message names only the
        /// first path.
        /// </summary>
        protected override IOTNode GetSourceAtPaths(IOTNode source, List<string> paths)
        {
            if (paths.Count == 0)
            {
                throw new ArgumentException("Must specify at least one path.");
            }
            if (paths.Count == 1)
            {
                return GetSourceAtPath(source, paths[0]);
            }
            foreach (string path in paths)
            {
                if (source.TryFindAtPath(path, out IOTNode? node, true))
                {
                    return node;
                }
            }
            throw new DeserializeException($"Unable to find node at path \"{paths[0]}\" or any of its aliases relative to \"{source.PathWithFile}\".");
        }

        protected override IOTNode MakeDestAtPath(ref IOTNode dest, string path)
        {
            // SerializeException and ThreadAbortException pass through unchanged, so serializer
            // errors are not wrapped twice; any other exception is wrapped with the target path
            // and the destination's path.
            try
            {
                return OTNode.MakeAtPath(ref dest, path);
            }
            catch (ThreadAbortException)
            {
                throw;
            }
            catch (SerializeException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new SerializeException($"Serialization to path \"{path}\" relative to node at path \"{dest.PathWithFile}\" failed.", ex);
            }
        }

        protected override bool SourceIsNull(IOTNode source)
        {
            return source is OTVoidNode;
        }

        /// <summary>
        /// Replace swaps the destination for a void node, and assigning it back through ref keeps
        /// the caller on the node now in the tree; the result is always true.
        /// </summary>
        protected override bool TryPutNullToDest(ref IOTNode dest)
        {
            dest = OTVoidNode.Replace(dest);
            return true;
        }

        protected override object GetSourceTrackingKey(IOTNode source, out bool keyIsLockable)
        {
            keyIsLockable = true;
            return source;
        }

        /// <summary>
        /// Destination keys are new OTSymLink wrappers rather than the node itself, while source
        /// keys are the node; GetGenericDestKey does the same.
        /// </summary>
        protected override object GetDestTrackingKey(IOTNode dest)
        {
            return new OTSymLink(dest);
        }

        protected override void PutTrackingKeyToDest(ref IOTNode dest, object trackingKey)
        {
            // An OTSymLink key is resolved to its current node and any other key is taken to be a
            // node; the destination is then replaced by a reference to that target.
            IOTNode target = trackingKey is OTSymLink ? ((OTSymLink)trackingKey).GetNode() : (IOTNode)trackingKey;
            dest = OTReferenceNode.Replace(dest, target);
        }

        protected override object GetGenericSourceKey(IOTNode source)
        {
            return source;
        }

        protected override object GetGenericDestKey(IOTNode dest)
        {
            return new OTSymLink(dest);
        }

        protected override OTSymLink GetSymlinkForDest(IOTNode dest)
        {
            return new OTSymLink(dest);
        }

        protected override IOTNode GetDestFromSymlink(OTSymLink symlink)
        {
            return symlink.GetNode();
        }

        protected override IOTNode DereferenceSource(IOTNode source)
        {
            // Follows a chain of reference nodes to its final target; any other node is returned
            // as it is.
            return source is OTReferenceNode link ? link.FindFinalTarget() : source;
        }

        /// <summary>
        /// Both savers wrap the node together with this serializer, so their Write calls go back
        /// through it.
        /// </summary>
        protected override IObjectSaver CreateObjectSaverForSource(IOTNode source)
        {
            return new ObjectTextObjectSaver(source, this);
        }

        protected override IObjectSaver CreateObjectSaverForDest(IOTNode dest)
        {
            return new ObjectTextObjectSaver(dest, this);
        }

        /// <summary>
        /// Lets the base class create further serializers of this concrete type.
        /// </summary>
        protected override ObjectTextSerializer CreateNewSerializer(bool registerDefaults)
        {
            return new ObjectTextSerializer(registerDefaults);
        }

        protected override ObjectTextSerializer CreateNewSerializer(ObjectTextSerializer baseSerializer)
        {
            return new ObjectTextSerializer(baseSerializer);
        }
    }
}
