using System;
using Ixmeno.Serialization;
using Ixmeno.Serialization.ObjectText;
using Ixmeno.Gui.Components.Children;
using Ixmeno.Gui.Layout;
using Ixmeno.ObjectText;

namespace Ixmeno.Gui
{
    /// <summary>
    /// Static class of predefined ILayoutAlgorithm implementations.
    /// </summary>
    public static class LayoutAlgorithms
    {
        #region Static Fields

        /// <summary>
        /// A <c>LayoutStretchAlgorithm</c> that layouts widgets from top to bottom.
        /// </summary>
        public static readonly ILayoutAlgorithm StretchTopToBottom =
            new LayoutStretchAlgorithm(LayoutStretchAlgorithm.LayoutDirection.TopToBottom);

        /// <summary>
        /// A <c>LayoutStretchAlgorithm</c> that layouts widgets from bottom to top.
        /// </summary>
        public static readonly ILayoutAlgorithm StretchBottomToTop =
            new LayoutStretchAlgorithm(LayoutStretchAlgorithm.LayoutDirection.BottomToTop);

        /// <summary>
        /// A <c>LayoutStretchAlgorithm</c> that layouts widgets from left to right.
        /// </summary>
        public static readonly ILayoutAlgorithm StretchLeftToRight =
                   new LayoutStretchAlgorithm(LayoutStretchAlgorithm.LayoutDirection.LeftToRight);

        /// <summary>
        /// A <c>LayoutStretchAlgorithm</c> that layouts widgets from right to left.
        /// </summary>
        public static readonly ILayoutAlgorithm StretchRightToLeft =
            new LayoutStretchAlgorithm(LayoutStretchAlgorithm.LayoutDirection.RightToLeft);


        /// <summary>
        /// A <c>LayoutTileAlgorithm</c> that layouts widgets in rows from the top-left corner to the right.
        /// </summary>
        public static readonly ILayoutAlgorithm TileTopLeftHorizontal =
            new LayoutTileAlgorithm(LayoutTileAlgorithm.LayoutDirection.TopLeftHorizontal, false, int.MaxValue);

        /// <summary>
        /// A <c>LayoutTileAlgorithm</c> that layouts widgets in columns from the top-left corner going down.
        /// </summary>
        public static readonly ILayoutAlgorithm TileTopLeftVertical =
            new LayoutTileAlgorithm(LayoutTileAlgorithm.LayoutDirection.TopLeftVertical, false, int.MaxValue);

        /// <summary>
        /// A <c>LayoutTileAlgorithm</c> that layouts widgets in rows from the top-right corner to the left.
        /// </summary>
        public static readonly ILayoutAlgorithm TileTopRightHorizontal =
            new LayoutTileAlgorithm(LayoutTileAlgorithm.LayoutDirection.TopRightHorizontal, false, int.MaxValue);

        /// <summary>
        /// A <c>LayoutTileAlgorithm</c> that layouts widgets in columns from the top-right corner going down.
        /// </summary>
        public static readonly ILayoutAlgorithm TileTopRightVertical =
            new LayoutTileAlgorithm(LayoutTileAlgorithm.LayoutDirection.TopRightVertical, false, int.MaxValue);

        /// <summary>
        /// A <c>LayoutTileAlgorithm</c> that layouts widgets in rows from the bottom-left corner to the right.
        /// </summary>
        public static readonly ILayoutAlgorithm TileBottomLeftHorizontal =
            new LayoutTileAlgorithm(LayoutTileAlgorithm.LayoutDirection.BottomLeftHorizontal, false, int.MaxValue);

        /// <summary>
        /// A <c>LayoutTileAlgorithm</c> that layouts widgets in columns from the bottom-left corner going up.
        /// </summary>
        public static readonly ILayoutAlgorithm TileBottomLeftVertical =
            new LayoutTileAlgorithm(LayoutTileAlgorithm.LayoutDirection.BottomLeftVertical, false, int.MaxValue);

        /// <summary>
        /// A <c>LayoutTileAlgorithm</c> that layouts widgets in rows from the bottom-right corner to the left.
        /// </summary>
        public static readonly ILayoutAlgorithm TileBottomRightHorizontal =
            new LayoutTileAlgorithm(LayoutTileAlgorithm.LayoutDirection.BottomRightHorizontal, false, int.MaxValue);

        /// <summary>
        /// A <c>LayoutTileAlgorithm</c> that layouts widgets in columns from the bottom-right corner going up.
        /// </summary>
        public static readonly ILayoutAlgorithm TileBottomRightVertical =
            new LayoutTileAlgorithm(LayoutTileAlgorithm.LayoutDirection.BottomRightVertical, false, int.MaxValue);

        /// <summary>
        /// A <c>LayoutTileAlgorithm</c> that layouts widgets in rows from the top-left corner to the right,
        /// wrapping when out of horizontal space.
        /// </summary>
        public static readonly ILayoutAlgorithm TileTopLeftHorizontalWrap =
            new LayoutTileAlgorithm(LayoutTileAlgorithm.LayoutDirection.TopLeftHorizontal, true, int.MaxValue);

        /// <summary>
        /// A <c>LayoutTileAlgorithm</c> that layouts widgets in columns from the top-left corner going down,
        /// wrapping when out of vertical space.
        /// </summary>
        public static readonly ILayoutAlgorithm TileTopLeftVerticalWrap =
            new LayoutTileAlgorithm(LayoutTileAlgorithm.LayoutDirection.TopLeftVertical, true, int.MaxValue);

        /// <summary>
        /// A <c>LayoutTileAlgorithm</c> that layouts widgets in rows from the top-right corner to the left,
        /// wrapping when out of horizontal space.
        /// </summary>
        public static readonly ILayoutAlgorithm TileTopRightHorizontalWrap =
            new LayoutTileAlgorithm(LayoutTileAlgorithm.LayoutDirection.TopRightHorizontal, true, int.MaxValue);

        /// <summary>
        /// A <c>LayoutTileAlgorithm</c> that layouts widgets in columns from the top-right corner going down,
        /// wrapping when out of vertical space.
        /// </summary>
        public static readonly ILayoutAlgorithm TileTopRightVerticalWrap =
            new LayoutTileAlgorithm(LayoutTileAlgorithm.LayoutDirection.TopRightVertical, true, int.MaxValue);

        /// <summary>
        /// A <c>LayoutTileAlgorithm</c> that layouts widgets in rows from the bottom-left corner to the right,
        /// wrapping when out of horizontal space.
        /// </summary>
        public static readonly ILayoutAlgorithm TileBottomLeftHorizontalWrap =
            new LayoutTileAlgorithm(LayoutTileAlgorithm.LayoutDirection.BottomLeftHorizontal, true, int.MaxValue);

        /// <summary>
        /// A <c>LayoutTileAlgorithm</c> that layouts widgets in columns from the bottom-left corner going up,
        /// wrapping when out of vertical space.
        /// </summary>
        public static readonly ILayoutAlgorithm TileBottomLeftVerticalWrap =
            new LayoutTileAlgorithm(LayoutTileAlgorithm.LayoutDirection.BottomLeftVertical, true, int.MaxValue);

        /// <summary>
        /// A <c>LayoutTileAlgorithm</c> that layouts widgets in rows from the bottom-right corner to the left,
        /// wrapping when out of horizontal space.
        /// </summary>
        public static readonly ILayoutAlgorithm TileBottomRightHorizontalWrap =
            new LayoutTileAlgorithm(LayoutTileAlgorithm.LayoutDirection.BottomRightHorizontal, true, int.MaxValue);

        /// <summary>
        /// A <c>LayoutTileAlgorithm</c> that layouts widgets in columns from the bottom-right corner going up,
        /// wrapping when out of vertical space.
        /// </summary>
        public static readonly ILayoutAlgorithm TileBottomRightVerticalWrap =
            new LayoutTileAlgorithm(LayoutTileAlgorithm.LayoutDirection.BottomRightVertical, true, int.MaxValue);


        /// <summary>
        /// A <c>LayoutCenterAlgorithm</c> that in rows from left to right, aligning center vertically.
        /// </summary>
        public static readonly ILayoutAlgorithm CenterMiddleByRow =
            new LayoutCenterAlgorithm(LayoutCenterAlgorithm.LayoutArrangement.MiddleByRow, false);

        /// <summary>
        /// A <c>LayoutCenterAlgorithm</c> that in columns from top to bottom, aligning center horizontally.
        /// </summary>
        public static readonly ILayoutAlgorithm CenterMiddleByColumn =
            new LayoutCenterAlgorithm(LayoutCenterAlgorithm.LayoutArrangement.MiddleByColumn, false);

        /// <summary>
        /// A <c>LayoutCenterAlgorithm</c> that layouts widgets on the left side aligned by center vertically.
        /// </summary>
        public static readonly ILayoutAlgorithm CenterLeft =
            new LayoutCenterAlgorithm(LayoutCenterAlgorithm.LayoutArrangement.Left, false);

        /// <summary>
        /// A <c>LayoutCenterAlgorithm</c> that layouts widgets on the right side aligned by center vertically.
        /// </summary>
        public static readonly ILayoutAlgorithm CenterRight =
            new LayoutCenterAlgorithm(LayoutCenterAlgorithm.LayoutArrangement.Right, false);

        /// <summary>
        /// A <c>LayoutCenterAlgorithm</c> that layouts widgets on the top side aligned by center horizontally.
        /// </summary>
        public static readonly ILayoutAlgorithm CenterTop =
            new LayoutCenterAlgorithm(LayoutCenterAlgorithm.LayoutArrangement.Top, false);

        /// <summary>
        /// A <c>LayoutCenterAlgorithm</c> that layouts widgets on the bottom side aligned by center horizontally.
        /// </summary>
        public static readonly ILayoutAlgorithm CenterBottom =
            new LayoutCenterAlgorithm(LayoutCenterAlgorithm.LayoutArrangement.Bottom, false);

        /// <summary>
        /// A <c>LayoutCenterAlgorithm</c> that in rows from left to right, aligning center vertically,
        /// wrapping when out of horizontal space.
        /// </summary>
        public static readonly ILayoutAlgorithm CenterMiddleByRowWrap =
            new LayoutCenterAlgorithm(LayoutCenterAlgorithm.LayoutArrangement.MiddleByRow, true);

        /// <summary>
        /// A <c>LayoutCenterAlgorithm</c> that in columns from top to bottom, aligning center horizontally,
        /// wrapping when out of vertical space.
        /// </summary>
        public static readonly ILayoutAlgorithm CenterMiddleByColumnWrap =
            new LayoutCenterAlgorithm(LayoutCenterAlgorithm.LayoutArrangement.MiddleByColumn, true);

        /// <summary>
        /// A <c>LayoutCenterAlgorithm</c> that layouts widgets on the left side aligned by center vertically,
        /// wrapping when out of horizontal space.
        /// </summary>
        public static readonly ILayoutAlgorithm CenterLeftWrap =
            new LayoutCenterAlgorithm(LayoutCenterAlgorithm.LayoutArrangement.Left, true);

        /// <summary>
        /// A <c>LayoutCenterAlgorithm</c> that layouts widgets on the right side aligned by center vertically,
        /// wrapping when out of horizontal space.
        /// </summary>
        public static readonly ILayoutAlgorithm CenterRightWrap =
            new LayoutCenterAlgorithm(LayoutCenterAlgorithm.LayoutArrangement.Right, true);

        /// <summary>
        /// A <c>LayoutCenterAlgorithm</c> that layouts widgets on the top side aligned by center horizontally,
        /// wrapping when out of vertical space.
        /// </summary>
        public static readonly ILayoutAlgorithm CenterTopWrap =
            new LayoutCenterAlgorithm(LayoutCenterAlgorithm.LayoutArrangement.Top, true);

        /// <summary>
        /// A <c>LayoutCenterAlgorithm</c> that layouts widgets on the bottom side aligned by center horizontally,
        /// wrapping when out of vertical space.
        /// </summary>
        public static readonly ILayoutAlgorithm CenterBottomWrap =
            new LayoutCenterAlgorithm(LayoutCenterAlgorithm.LayoutArrangement.Bottom, true);

        #endregion

        #region Internal Class Serializer

        /// <summary>
        /// Serializer class for LayoutAlgorithms. Serializes available static algorithms by name.
        /// </summary>
        [DefaultSerializer]
        public class Serializer : IObjectTextSerializer, IObjectTextDeserializer
        {
            /// <summary>
            /// Whether the serializer can write the given type to primitive types.
            /// </summary>
            /// <param name="type">Type.</param>
            public bool CanWrite(Type type)
            {
                // Matches only the interface type exactly; a property declared as a concrete
                // algorithm class is not handled by this serializer.
                return type == typeof(ILayoutAlgorithm);
            }

            /// <summary>
            /// Writes the specified ILayoutAlgorithm to the specified OTNode.
            /// </summary>
            /// <param name="s">ObjectTextSerializer.</param>
            /// <param name="dest">Otnode.</param>
            /// <param name="obj">IObjectTextSerializable.</param>
            /// <param name="type">Object type.</param>
            /// <param name="progressTracker">Progress tracker.</param>
            /// <param name="member">Member reflection info.</param>
            public void Write(ObjectTextSerializer s, IOTNode dest, object obj, Type type, ProgressTracker progressTracker, System.Reflection.MemberInfo member)
            {
                // Looks the instance up by reference among the public static fields, so only the
                // exact shared instances declared here are written by name; an equal but
                // separately built algorithm falls through to full serialization.
                var fields = typeof(LayoutAlgorithms).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);
                foreach (var field in fields)
                {
                    if (field.GetValue(null) == obj)
                    {
                        // The field name is the whole saved form, so renaming a field here breaks
                        // loading of any data saved under the old name.
                        s.Write(dest, (object)field.Name, Serialization.WriteFlags.None, null, member);
                        return;
                    }
                }
                // Unknown layout algorithm.
                s.Write(dest, obj, Serialization.WriteFlags.None, null, member);
            }

            /// <summary>
            /// Whether the serializer can read into objects from the OTNode of the given type.
            /// </summary>
            /// <param name="type">Type.</param>
            public bool CanRead(Type type)
            {
                // Same exact-type rule as CanWrite, so what is written by name can be read back by
                // name.
                return type == typeof(ILayoutAlgorithm);
            }

            /// <summary>
            /// Reads from the specified OTNode and returns the deserialized impl.
            /// </summary>
            /// <param name="s">ObjectTextSerializer.</param>
            /// <param name="source">Otnode.</param>
            /// <param name="type">Object type.</param>
            /// <param name="progressTracker">Progress tracker.</param>
            /// <param name="member">Member reflection info.</param>
            public object Read(ObjectTextSerializer s, IOTNode source, Type type, ProgressTracker progressTracker, System.Reflection.MemberInfo member)
            {
                var ofn = source as OTFieldNode;
                if (ofn != null)
                {
                    // A field node is taken to hold a name; any other node shape is read as a
                    // fully serialized algorithm below.
                    string name = s.Read<string>(ofn, Serialization.ReadFlags.None, null, member);
                    // Name lookup is case-sensitive and reflection-based, so every public static
                    // field of this class counts as a loadable name.
                    var field = typeof(LayoutAlgorithms).GetField(name, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);
                    if (field != null)
                    {
                        // Returns the shared static instance itself, so every widget loaded with
                        // the same name shares one algorithm object.
                        return field.GetValue(null);
                    }
                    // An unknown name fails the load instead of falling back to a default layout.
                    throw new DeserializeException("There is no layout algorithm called '" + ofn.Value + "'.");
                }
                // Unknown layout algorithm, read without this serializer, which would take it again.
                return s.Read<ILayoutAlgorithm>(source, Serialization.ReadFlags.SkipCustomDeserializer, null, member);
            }
        }
        #endregion
    }
}
