/*
 * Picks one sprite from an array by elapsed time, using a fixed per-frame interval and a wrap mode
 * that maps times past the end back into range. Duration and FramesPerSecond are other views of
 * Interval and convert on set, so Frames must be set before Duration is assigned. Writing stores
 * frames, interval and wrap mode; reading also accepts an atlas grid form and a Duration or
 * FramesPerSecond in place of Interval.
 */
using Ixmeno.Geometry;
using Ixmeno.PortableHashing;
using Ixmeno.Serialization;
using Ixmeno.Serialization.Generic;
using Ixmeno.Timing;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

namespace Ixmeno.Graphics;

/// <summary>
/// A <see cref="IAnimatedSprite"/> composed of an array of sprites and a time interval.
/// </summary>
[TrackMultipleReferences]
public class AnimatedSprite : IAnimatedSprite, IGenericContentDeserializable, IGenericSerializable
{
    private ISprite[] p_frames;
   
    public ISprite[] Frames
    {
        get
        {
            return p_frames;
        }
        // Lets the constructor assign through this setter while nullable analysis still sees the
        // field as set.
        [MemberNotNull(nameof(p_frames))]
        set
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));
            if (value.Length == 0)
                throw new ArgumentException("There must be at least one sprite frame.", nameof(value));
            p_frames = value;
        }
    }
    
    public Time Interval { get; set; }

    #region Optional
    public Time Duration
    {
        get
        {
            // Total length is frame count times interval, e.g. 4 frames at 0.25 give 1.0.
            return (Time)(Frames.Length * (float)Interval);
        }
        set
        {
            // Splits the total evenly over the current frames, e.g. 2.0 over 4 frames sets
            // Interval to 0.5.
            Interval = (Time)(value / Frames.Length);
        }
    }
    
    public float FramesPerSecond
    {
        get
        {
            // Reciprocal of Interval, e.g. 0.1 gives 10.
            return 1f / Interval;
        }
        set
        {
            Interval = 1f / value;
        }
    }

    public AnimationWrapMode WrapMode { get; set; }
    #endregion

    public AnimatedSprite(ISprite[] frames, Time interval, AnimationWrapMode wrapMode = AnimationWrapMode.Loop)
    {
        if (frames == null)
            throw new ArgumentNullException(nameof(frames));
        if (frames.Length == 0)
            throw new ArgumentException("There must be at least one sprite frame.", nameof(frames));
        Frames = frames;
        Interval = interval;
        WrapMode = wrapMode;
    }

    public int GetFrame(Time time)
    {
        // A zero interval returns the first frame, which also avoids dividing by zero below.
        if (Interval == Time.Zero)
            return 0;
        int index;
        switch (WrapMode)
        {
            case AnimationWrapMode.Loop:
                index = (int)(Mathx.Wrap(time, 0, Duration) / Interval);
                break;
            case AnimationWrapMode.Clamp:
                // A time at or past Duration gives an index equal to Frames.Length, which the
                // final Min pulls back.
                index = (int)(Mathx.Clamp(time, 0, Duration) / Interval);
                break;
            case AnimationWrapMode.PingPong:
                index = (int)(Mathx.PingPong(time, 0, Duration) / Interval);
                break;
            default:
                throw new NotSupportedException($"AnimationWrapMode '{WrapMode}' is not supported.");
        }
        // Caps the index at the last frame, e.g. 3 frames at 0.5 with time 1.5 give 3, returned as
        // 2.
        return Mathx.Min(index, Frames.Length - 1);
    }
    
    public ISprite GetSprite(Time time)
    {
        return Frames[GetFrame(time)];
    }

    void IGenericSerializable.WriteTo(GenericSerialWriter writer, ProgressTracker? progressTracker, MemberInfo? member)
    {
        writer.WriteToPath("Frames", Frames);
        writer.WriteToPath("Interval", Interval);
        writer.WriteToPath("WrapMode", WrapMode);
    }

    /// <summary>
    /// Frames are read before any timing value because the Duration setter divides by the frame
    /// count.
    /// </summary>
    void IGenericContentDeserializable.ReadContentFrom(GenericSerialReader reader, ProgressTracker? progressTracker, MemberInfo? member)
    {
        if (reader.HasValueAt("AtlasSprite"))
        {
            var atlasSprite = reader.ReadFromPath<Sprite>("AtlasSprite");
            int frameCount = reader.ReadFromPath<int>("FrameCount");
            var frameSize = reader.ReadFromPath<IntVector2>("FrameSize");
            var framePadding = reader.ReadOptionalFromPath("FramePadding", IntVector2.Zero);
            var framesOffset = reader.ReadOptionalFromPath("FramesOffset", IntVector2.Zero);
            // The int.MaxValue default keeps every frame in one row.
            int framesPerRow = reader.ReadOptionalFromPath("FramesPerRow", int.MaxValue);
            Frames = new ISprite[frameCount];
            for (int i = 0; i < frameCount; i++)
            {
                int row = i / framesPerRow;
                int column = i % framesPerRow;
                // With size 16, padding 2, offset 0 and 4 per row, frame 5 is row 1, column 1,
                // giving x = y = 18.
                int gridX = framesOffset.X + ((frameSize.X + framePadding.X) * column);
                int gridY = framesOffset.Y + ((frameSize.Y + framePadding.Y) * row);
                var frame = new Sprite(atlasSprite);
                // Without a texture the frame gets Rect.Zero as its UV rectangle.
                frame.UVRect = atlasSprite.Texture?.GetUVRect(new IntRect(gridX, gridY, frameSize.X, frameSize.Y)) ?? Rect.Zero;
                Frames[i] = frame;
            }
        }
        else
        {
            Frames = reader.ReadFromPath<ISprite[]>("Frames");
        }
        // Duration wins over FramesPerSecond, which wins over Interval; Interval is required only
        // when neither is present.
        if (reader.HasValueAt("Duration"))
        {
            Duration = reader.ReadFromPath<Time>("Duration");
        }
        else if (reader.HasValueAt("FramesPerSecond"))
        {
            FramesPerSecond = reader.ReadFromPath<float>("FramesPerSecond");
        }
        else
        {
            Interval = reader.ReadFromPath<Time>("Interval");
        }
        if (reader.HasValueAt("WrapMode"))
        {
            WrapMode = reader.ReadFromPath<AnimationWrapMode>("WrapMode");
        }
        else
        {
            // A missing wrap mode falls back to Loop, matching the constructor default.
            WrapMode = AnimationWrapMode.Loop;
        }
    }
}
