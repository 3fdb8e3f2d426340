using Ixmeno.Geometry;

namespace Ixmeno.Scene2D;

public partial class SceneNode {
    /// <summary>
    /// A child's world matrix: its local transform applied first, then this node's world
    /// transform.
    /// </summary>
    private Matrix GetChildWorldTransform(Matrix childLocal) {
        UpdateCachedWorldTransform();
        return _cachedWorldTransform * childLocal;
    }

    /// <summary>
    /// A child's inverse world matrix: this node's inverse world transform applied first, then the
    /// child's inverse local transform.
    /// </summary>
    private Matrix GetChildInverseWorldTransform(Matrix childInverseLocal) {
        UpdateCachedInverseWorldTransform();
        return childInverseLocal * _cachedInverseWorldTransform;
    }

    /// <summary>
    /// The per-axis product of the scales from this node up to the top of its chain. Like
    /// GetCumulativeRotation, it ignores how rotations turn the axes.
    /// </summary>
    private Vector2 GetCumulativeScaling() {
        Vector2 result = Scale;
        if(Parent != null) {
            result *= Parent.GetCumulativeScaling();
        }
        return result;
    }

    public Vector2 TransformScaleToWorld(Vector2 scale) {
        return scale * GetCumulativeScaling();
    }

    public Vector2 TransformScaleFromWorld(Vector2 scale) {
        return scale / GetCumulativeScaling();
    }

    public Vector2 TransformScaleFrom(Vector2 scale, SceneNode node) {
        if(node == null) {
            throw new ArgumentNullException(nameof(node));
        }
        if(ReferenceEquals(node, this)) {
            return scale;
        }
        return scale * node.GetCumulativeScaling() / GetCumulativeScaling();
    }
}
