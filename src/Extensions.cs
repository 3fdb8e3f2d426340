/*
 * Extension methods that lazily project a sequence of Geo entries onto their objects or their
 * positions.
 */
using Ixmeno.Geometry;
using Ixmeno.Geometry.Containers;
using System;
using System.Collections.Generic;

public static class Extensions
{
	public static IEnumerable<TObj> GetObjects<TObj, TPos>(this IEnumerable<Geo<TObj, TPos>> geos) where TPos : IShape
	{
		// Runs only when the result is iterated, and re-reads the source on each iteration.
		foreach (Geo<TObj, TPos> geo in geos)
		{
			yield return geo.Object;
		}
	}

	public static IEnumerable<TPos> GetPositions<TObj, TPos>(this IEnumerable<Geo<TObj, TPos>> geos) where TPos : IShape
	{
		foreach (Geo<TObj, TPos> geo in geos)
		{
			yield return geo.Position;
		}
	}
}
