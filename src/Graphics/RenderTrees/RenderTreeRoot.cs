/*
 * Draws a render tree depth-first from the root, applying each internal node's render settings on
 * the way down and restoring them on the way up. Leaves draw through a cached settings value that
 * is pushed to the graphics manager only when it may have changed. Internal nodes marked static
 * are drawn through a StaticSubTree, which caches render batches built from its leaves and
 * rebuilds them when the incoming settings differ or the node raises BatchingInvalidated. Dynamic
 * nodes inside a static subtree become DynamicSubTreeBatch entries that call back into DrawNode on
 * each draw. After each Draw, static subtrees not reached in that pass are disposed, using a mark
 * number that advances per frame.
 */
using System.Runtime.CompilerServices;
using Ixmeno.Geometry;

namespace Ixmeno.Graphics.RenderTrees
{
	/// <summary>
	/// A <see cref="InternalNode"/> that represents the root node of a <see cref="RenderTree"/>.
	/// </summary>
	public partial class RenderTreeRoot : InternalNode, IDisposable
	{
		public RenderTreeRoot()
		{
		}

		/// <summary>
		/// Each cached subtree is unsubscribed from its node's BatchingInvalidated event and has
		/// its batches disposed; the dictionary itself keeps its entries.
		/// </summary>
		public void Dispose()
		{
			// Dispose all static sub-trees.
			foreach(StaticSubTree sst in _staticSubTrees.Values)
				sst.Dispose();

			_disposed = true;
		}

		public void Draw(GraphicsManager gfx)
		{
			if(gfx == null)
				throw new ArgumentNullException(nameof(gfx));

			// All draw calls to gfx must be within the push transform & push clip-rect calls.
			using(gfx.PushTransform())
			using(gfx.PushClipper())
			{
				// Each pass starts from an identity transform, white color scale and the clipper
				// current after PushClipper.
				var curRenderSettings = new InternalRenderSettings
				{
					Clipper = gfx.Clipper,
					Transform = Matrix.Identity,
					ColorScale = Color.White
				};

				// Starting clean works because the root is an internal node: its settings are
				// pushed and the flag set before any leaf below it draws.
				bool renderSettingsDirty = false;

				DrawNode(gfx, this, ref curRenderSettings, ref renderSettingsDirty);
			}

			// Mark-sweep to get rid of static subtrees that are not used anymore.
			{
				// Removal is deferred to a separate list because the dictionary cannot be modified
				// while it is being enumerated.
				List<IRenderTreeInternalNode>? toRemove = null;

				// A subtree whose MarkNumber differs from this frame's was not reached by
				// DrawNode, e.g. because its node was disabled or detached, so it is destroyed.
				foreach((IRenderTreeInternalNode node, StaticSubTree sst) in _staticSubTrees)
					if(sst.MarkNumber != _curMarkNum)
					{
						toRemove ??= new List<IRenderTreeInternalNode>();

						toRemove.Add(node);
					}

				if(toRemove != null)
					foreach(IRenderTreeInternalNode node in toRemove)
						DestroyStaticSubTree(node);
			}

			// Incremented after the sweep so that marks set in the next frame differ from this
			// one's.
			_curMarkNum++;
		}

		/// <summary>
		/// curRenderSettings carries the combined settings for the current position in the tree,
		/// and renderSettingsDirty records whether they must be applied to gfx before the next leaf
		/// draws.
		/// </summary>
		private void DrawNode(GraphicsManager gfx, IRenderTreeNode node, ref InternalRenderSettings curRenderSettings, ref bool renderSettingsDirty)
		{
			if(!node.IsEnabled)
				return;

			if(node is IRenderTreeInternalNode inode)
			{
				// A static node receives the settings in effect above it; its own settings are
				// pushed inside the subtree's batch building.
				if(inode.PerformanceMode == RenderPerformanceMode.Static)
				{
					if(!_staticSubTrees.TryGetValue(inode, out StaticSubTree? sst))
						sst = CreateStaticSubTree(inode);

					sst.Draw(gfx, curRenderSettings);
					sst.MarkNumber = _curMarkNum;
					// The subtree's batches may have changed gfx state, so the cached settings
					// must be reapplied before the next leaf.
					renderSettingsDirty = true;
				}
				else
				{
					List<IRenderTreeNode> children = inode.GetChildren();

					int numChildren = children.Count;

					// A node with no children is skipped entirely, so its settings are never
					// pushed.
					if(numChildren > 0)
					{
						// The settings are saved by value and restored after the children, so each
						// sibling sees its parent's settings rather than a previous sibling's.
						var prevRenderSettings = curRenderSettings;
						inode.GetRenderSettings(out InternalRenderSettings newRenderSettings);
						PushRenderSettings(ref newRenderSettings, ref curRenderSettings);

						renderSettingsDirty = true;

						for(int i = 0; i < numChildren; i++)
							DrawNode(gfx, children[i], ref curRenderSettings, ref renderSettingsDirty);

						curRenderSettings = prevRenderSettings;
						renderSettingsDirty = true;
					}
				}
			}
			else
			{
				IRenderTreeLeafNode lnode = (IRenderTreeLeafNode)node;

				// Settings are applied lazily; e.g. three sibling leaves under one node trigger a
				// single ApplyTo.
				if(renderSettingsDirty)
				{
					curRenderSettings.ApplyTo(gfx);
					renderSettingsDirty = false;
				}

				lnode.DrawDynamic(gfx, curRenderSettings.ColorScale);
			}
		}

		private StaticSubTree CreateStaticSubTree(IRenderTreeInternalNode subTreeRoot)
		{
			var sst = new StaticSubTree(this, subTreeRoot);
			_staticSubTrees.Add(subTreeRoot, sst);
			return sst;
		}

		private void DestroyStaticSubTree(IRenderTreeInternalNode subTreeRoot)
		{
			// The indexer throws if the node has no subtree.
			StaticSubTree sst = _staticSubTrees[subTreeRoot];
			_staticSubTrees.Remove(subTreeRoot);
			sst.Dispose();
		}

		private class StaticSubTree : IDisposable
		{
			public int MarkNumber { get; set; }

			public StaticSubTree(RenderTreeRoot rtr, IRenderTreeInternalNode subTreeRoot)
			{
				_rtr = rtr;
				_subTreeRoot = subTreeRoot;

				_subTreeRoot.BatchingInvalidated += Invalidate;
			}

			public void Dispose()
			{
				Invalidate();

				_subTreeRoot.BatchingInvalidated -= Invalidate;
			}

			public void Draw(GraphicsManager gfx, InternalRenderSettings renderSettings)
			{
				// Any change in the incoming clipper, transform or color scale discards the
				// batches, because they were built from the previous settings.
				if(!renderSettings.Equals(_prevRenderSettings))
				{
					_prevRenderSettings = renderSettings;
					Invalidate();
				}

				if(_isDirty)
				{
					// renderSettings is a by-value parameter, so the pushes and restores inside
					// CreateBatches do not reach the caller or _prevRenderSettings.
					CreateBatches(gfx, _subTreeRoot, ref renderSettings);
					_isDirty = false;
				}

				int numBatches = _batches.Count;
				for(int i = 0; i < numBatches; i++)
					_batches[i].Draw(gfx);
			}

			private void CreateBatches(GraphicsManager gfx, IRenderTreeNode node, ref InternalRenderSettings curRenderSettings)
			{
				if(!node.IsEnabled)
					return;

				if(node is IRenderTreeInternalNode inode)
				{
					// A dynamic node becomes one batch that redraws the whole node through
					// DrawNode each time, rather than having its leaves batched.
					if(inode.PerformanceMode == RenderPerformanceMode.Dynamic)
					{
						var sb = new DynamicSubTreeBatch(_rtr, inode, curRenderSettings);
						_batches.Add(sb);
					}
					else
					{
						List<IRenderTreeNode> children = inode.GetChildren();

						int numChildren = children.Count;
						if(numChildren > 0)
						{
							var prevRenderSettings = curRenderSettings;
							inode.GetRenderSettings(out InternalRenderSettings newRenderSettings);
							PushRenderSettings(ref newRenderSettings, ref curRenderSettings);

							for(int i = 0; i < numChildren; i++)
								CreateBatches(gfx, children[i], ref curRenderSettings);

							curRenderSettings = prevRenderSettings;
						}
					}
				}
				else
				{
					IRenderTreeLeafNode lnode = (IRenderTreeLeafNode)node;

					Rect? preComputedBounds = lnode.GetBounds(curRenderSettings);

					if(!TryAddToExistingBatch(lnode, ref curRenderSettings, preComputedBounds))
					{
						IRenderBatch newBatch = lnode.CreateRenderBatch(gfx, curRenderSettings, preComputedBounds);
						_batches.Add(newBatch);
					}
				}
			}

			private bool TryAddToExistingBatch(IRenderTreeLeafNode leafNode, ref InternalRenderSettings curRenderSettings, Rect? preComputedBounds)
			{
				int numBatches = _batches.Count;

				if(numBatches < 1)
					return false;

				// Batches are searched newest first, and the search stops at the first batch that
				// reports the leaf cannot render after it; without precomputed bounds, only the
				// newest batch is tried.
				for(int i = numBatches - 1; i >= 0; i--)
				{
					IRenderBatch batch = _batches[i];

					if(batch.TryAddToBatch(leafNode, curRenderSettings, preComputedBounds))
						return true;

					if(preComputedBounds == null || !batch.CanRenderAfter(preComputedBounds.Value))
						return false;
				}

				return false;
			}

			/// <summary>
			/// Disposes and drops every batch and marks the subtree for rebuilding on its next
			/// Draw; it also serves as the BatchingInvalidated handler.
			/// </summary>
			private void Invalidate()
			{
				int numBatches = _batches.Count;
				for(int i = 0; i < numBatches; i++)
					_batches[i].Dispose();

				_batches.Clear();

				_isDirty = true;
			}

			private readonly RenderTreeRoot _rtr;
			private readonly IRenderTreeInternalNode _subTreeRoot;
			private readonly List<IRenderBatch> _batches = new List<IRenderBatch>();
			/// <summary>
			/// Starts dirty so the first Draw builds the batches.
			/// </summary>
			private bool _isDirty = true;
			private InternalRenderSettings _prevRenderSettings;
		}

		private class DynamicSubTreeBatch : IRenderBatch
		{
			public DynamicSubTreeBatch(RenderTreeRoot rtr, IRenderTreeInternalNode subTreeRoot, InternalRenderSettings curRenderSettings)
			{
				_rtr = rtr;
				_subTreeRoot = subTreeRoot;
				_curRenderSettings = curRenderSettings;
			}

			public void Dispose()
			{
			}

			public void Draw(GraphicsManager gfx)
			{
				// Passing true makes the first leaf reached apply the stored settings, since
				// earlier batches may have left gfx in another state.
				bool dummy = true;
				_rtr.DrawNode(gfx, _subTreeRoot, ref _curRenderSettings, ref dummy);
			}

			public bool TryAddToBatch(IRenderTreeLeafNode leafNode, InternalRenderSettings renderSettings, Rect? preComputedBounds)
			{
				// No-op since we have nothing to 'batch' user geometry into.
				return false;
			}

			public bool CanRenderAfter(Rect rect)
			{
				// No-op since we have nothing to 'batch' user geometry into.
				return false;
			}

			private readonly RenderTreeRoot _rtr;
			private readonly IRenderTreeInternalNode _subTreeRoot;
			/// <summary>
			/// Not readonly because DrawNode takes it by ref; DrawNode restores it after each child
			/// list, so it holds the same value between draws.
			/// </summary>
			private InternalRenderSettings _curRenderSettings;
		}

		/// <summary>
		/// Defines settings regarding how to render to a <see cref="GraphicsManager"/>
		/// at a specific node within a <see cref="RenderTree"/>.
		/// </summary>
		/// <remarks>
		/// Used externally in <see cref="IRenderTreeInternalNode.GetRenderSettings"/> to update internal
		/// render settings. I've decided to expose it and its members to allow quick
		/// and performant updates of the internal render settings.
		/// 
		/// This is internal because its members are bare-bones and could be only partially correct.
		/// 
		/// Many users should not need to construct an instance of this object and pass it by ref, but we're not
		/// against it since we know what we're doing.
		/// </remarks>
		public partial struct InternalRenderSettings : IEquatable<InternalRenderSettings>
		{
			public Rect? Clipper;
			public Matrix Transform;
			public Color ColorScale;

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public readonly bool Equals(InternalRenderSettings other)
			{
				return Clipper.Equals(other.Clipper)
					&& Transform.Equals(other.Transform)
					&& ColorScale.Equals(other.ColorScale);
			}

			public override readonly bool Equals(object? obj)
			{
				return obj is InternalRenderSettings settings && Equals(settings);
			}

			public override readonly int GetHashCode()
			{
				// Combines the three fields by multiply-add with 17 and 23; unchecked lets the
				// products wrap instead of throwing in a checked build.
				int hashCode = 17;
				unchecked
				{
					hashCode = hashCode * 23 + Clipper.GetHashCode();
					hashCode = hashCode * 23 + Transform.GetHashCode();
					hashCode = hashCode * 23 + ColorScale.GetHashCode();
				}
				return hashCode;
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public static bool operator ==(InternalRenderSettings left, InternalRenderSettings right)
				=> left.Equals(right);

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public static bool operator !=(InternalRenderSettings left, InternalRenderSettings right)
				=> !left.Equals(right);
		}

		private readonly Dictionary<IRenderTreeInternalNode, StaticSubTree> _staticSubTrees = new Dictionary<IRenderTreeInternalNode, StaticSubTree>();
		private int _curMarkNum = int.MinValue;
		private bool _disposed;
	}
}
