namespace Ixmeno.Geometry;

/// <summary>
/// Called for each grid cell a <see cref="Segment.Raytrace(RaytraceCallback)"/> walk passes
/// through, in order. Setting <paramref name="terminate"/> to true ends the walk.
/// </summary>
public delegate void RaytraceCallback(IntVector2 cell, ref bool terminate);
