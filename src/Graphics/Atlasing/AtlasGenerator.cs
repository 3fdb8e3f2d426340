using System;
using System.Collections.Generic;
using System.Linq;
using Ixmeno.Geometry;

namespace Ixmeno.Graphics.Atlasing
{
	/// <summary>
	/// Utility methods for automatically generating a <see cref="Texture"/> atlas.
	/// </summary>
	public static class AtlasGenerator
	{
		/// <summary>
		/// Creates a texture atlas. The output is a single <see cref="Texture"/> image that contains all the
		/// input images, and a collection of coordinates indicating where each input image was placed within
		/// the atlas. These coordinates are represented by the <see cref="IntRect"/> objects and the
		/// sizes of each image in <paramref name="resultRects"/>.
		/// </summary>
		/// <param name="textureDatas">
		/// The input images for which to generate an atlas.
		/// </param>
		/// <param name="maxSize">
		/// The maximum width & height of the resulting image in pixels.
		/// Power-of-two output dimensions are used when <see cref="GraphicsCapabilities.RequiresPowerOf2Textures"/>
		/// is true. The resulting image will not exceed these dimensions.
		/// </param>
		/// <param name="padding">
		/// Spacing to leave between each input image in the atlas, in pixels.
		/// </param>
		/// <param name="resultRects">
		/// Where to output the dimensions where each input image was placed within the atlas.
		/// Each <see cref="KeyValuePair{TKey, TValue}.Key"/> is an image from <paramref name="textureDatas"/>.
		/// Each <see cref="KeyValuePair{TKey, TValue}.Value"/> is the area that the corresponding image occupies within
		/// the atlas.
		/// The sizes of these keys are guaranteed to be equal to the sizes of their corresponding values.
		/// The sizes of the images were passed to this method, too, but it is more convenient to output the area both times.
		/// </param>
		/// <param name="postProcessParams">
		/// Values for post-processing the input images before the atlas is created.
		/// I recommend using this for gamma correction, in particular gamma premultiplication.
		/// </param>
		/// <param name="sampleMode">Texture sample mode of the output texture.</param>
		/// <param name="uMode">Texture U-wrap mode of the output texture.</param>
		/// <param name="vMode">Texture V-wrap mode of the output texture.</param>
		/// <param name="perfMode">Performance mode of the output texture.</param>
		/// <returns>The generated atlas texture.</returns>
		/// <exception cref="ArgumentException"><paramref name="resultRects"/> is not empty.</exception>
		public static Texture CreateAtlasTexture(IEnumerable<TextureData> textureDatas, IntVector2 maxSize, int padding,
												ICollection<KeyValuePair<TextureData, IntRect>> resultRects, PostProcessParams postProcessParams,
												TextureSampleMode sampleMode = TextureSampleMode.Linear,
												TextureUVMode uMode = TextureUVMode.Clamp,
												TextureUVMode vMode = TextureUVMode.Clamp,
												PerformanceMode perfMode = PerformanceMode.Immutable)
		{
			using TextureData? texData = CreateAtlasTextureData(textureDatas, maxSize, App.Graphics.Capabilities.RequiresPowerOf2Textures,
															padding, resultRects, postProcessParams);

			// A null result means the images could not be placed, and no texture is created in
			// that case.
			if(texData == null)
				return null;

			// The using declaration disposes texData when this method returns, after Create has
			// been called with it.
			return App.Graphics.Textures.Create(texData, sampleMode, uMode, vMode, perfMode);
		}

		/// <summary>
		/// Creates a texture atlas. The output is a single <see cref="TextureData"/> image that contains all the
		/// input images, and a collection of coordinates indicating where each input image was placed within
		/// the atlas. These coordinates are represented by the <see cref="IntRect"/> objects and the
		/// sizes of each image in <paramref name="resultRects"/>.
		/// </summary>
		/// <param name="textureDatas">
		/// The input images for which to generate an atlas.
		/// </param>
		/// <param name="maxSize">
		/// The maximum width & height of the resulting image in pixels.
		/// If <paramref name="powerOf2"/> is false, the atlas generator will attempt to minimize the
		/// dimensions of the resulting image, but will not exceed these dimensions.
		/// If <paramref name="powerOf2"/> is true, the atlas generator will attempt to create an
		/// image of dimensions 2^(sqrt(pow(2,max(w,h))+1) and will not exceed <paramref name="maxSize"/>,
		/// where w and h are the width and height of the largest input image.
		/// </param>
		/// <param name="powerOf2">
		/// Indicates whether the output image should have power-of-two dimensions.
		/// It is recommended to pass <see cref="GraphicsCapabilities.RequiresPowerOf2Textures"/>.
		/// </param>
		/// <param name="padding">
		/// Spacing to leave between each input image in the atlas, in pixels.
		/// </param>
		/// <param name="resultRects">
		/// Where to output the dimensions where each input image was placed within the atlas.
		/// Each <see cref="KeyValuePair{TKey, TValue}.Key"/> is an image from <paramref name="textureDatas"/>.
		/// Each <see cref="KeyValuePair{TKey, TValue}.Value"/> is the area that the corresponding image occupies within
		/// the atlas.
		/// The sizes of these keys are guaranteed to be equal to the sizes of their corresponding values.
		/// The sizes of the images were passed to this method, too, but it is more convenient to output the area both times.
		/// </param>
		/// <param name="postProcessParams">
		/// Values for post-processing the input images before the atlas is created.
		/// I recommend using this for gamma correction, in particular gamma premultiplication.
		/// </param>
		/// <returns>The generated atlas image.</returns>
		public static TextureData CreateAtlasTextureData(IEnumerable<TextureData> textureDatas, IntVector2 maxSize, bool powerOf2, int padding,
														ICollection<KeyValuePair<TextureData, IntRect>> resultRects, PostProcessParams postProcessParams)
		{
			if(textureDatas == null)
				throw new ArgumentNullException(nameof(textureDatas));

			if(resultRects == null)
				throw new ArgumentNullException(nameof(resultRects));

			// resultRects must start empty because every pair in it is copied into the atlas
			// later. Any leftover entries would be drawn too.
			if(resultRects.Count > 0)
				throw new ArgumentException("The specified resultRects collection must not contain any initial items.", nameof(resultRects));

			// This projection is lazy. Sizes are read only when ComputeAtlasRects enumerates them,
			// so a null element throws there.
			var itemSizes = textureDatas.Select(t => new KeyValuePair<TextureData, IntVector2>(t, t.PixelSize));

			// On success, resultRects and atlasSize describe the layout that the copy loop below
			// relies on.
			if(AtlasUtil.ComputeAtlasRects(itemSizes, maxSize, powerOf2, padding, resultRects, out IntVector2 atlasSize))
			{
				var result = TextureData.CreateEmpty(atlasSize, mipLevels: 1, TextureFormat.B8G8R8A8);

				foreach((TextureData tex, IntRect destRect) in resultRects)
					tex.CopyTo(new IntRect(IntVector2.Zero, destRect.Size), result, destRect.Location);

				// Post-processing runs once on the finished atlas rather than on each input image,
				// so the padding pixels are processed too.
				result.ApplyPostProcessParams(postProcessParams);

				return result;
			}

			// When placement fails, nothing is allocated and null is returned.
			return null;
		}
	}
}
