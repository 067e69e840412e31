/*
 * Tests single game parts outside a full play session: the floating text and arrow of the effects
 * manager, the sprite-sheet line, the example wheel, the AudioSource fade and the post-processing
 * material factory. Some tests start the scene through SceneTest. Others make bare GameObjects and
 * advance time with Frames, which steps the engine directly by a fixed amount so frame counts are
 * exact.
 */
using System;
using UnityEngine;
using UnityEngine.PostProcessing;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

public class PartsTests : SceneTest
{
    /// <summary>
    /// Calls EngineHost.Step count times with exactly step seconds each, so 21 frames of 0.05 s end
    /// at 1.05 s.
    /// </summary>
    static void Frames(int count, float step)
    {
        for (int i = 0; i < count; i++) EngineHost.Step(step);
    }

    [Fact]
    public void FloatingTextRisesFadesAndGoesAndTheArrowPointsAndFades()
    {
        Start();
        EffectsManager.Instance.DisplayTextEffect("Great", new Vector3(100, 50, 0), Color.white);
        // The text is found by its content; its parent is the holder that moves, and it starts at
        // the given point.
        Text text = Array.Find(Object.FindObjectsOfType<Text>(), t => t.text == "Great");
        Assert.Equal(new Vector3(100, 50, 0), text.transform.parent.localPosition);
        Run(2.05f);
        // After 2.05 s the holder has risen 220 units to y = 270 and is fully transparent. 0.2 s
        // later it is destroyed, which text == null detects through the engine's overloaded ==.
        Assert.Equal(270f, text.transform.parent.localPosition.y, 1);
        Assert.Equal(0f, text.transform.parent.GetComponent<CanvasGroup>().alpha);
        Run(0.2f);
        Assert.True(text == null);

        GameObject arrow = EffectsManager.Instance.arrowImage;
        EffectsManager.Instance.PointArrowAtPoint(new Vector3(10, 20, 0), new Vector2(5, 5));
        // The arrow sits at the point plus the offset, (10, 20) + (5, 5) = (15, 25), shows at
        // alpha 1 and has faded to 0 after 2.8 s.
        Assert.Equal(new Vector3(15, 25, 0), arrow.transform.localPosition);
        Assert.Equal(1f, arrow.GetComponent<CanvasGroup>().alpha);
        Run(2.8f);
        Assert.Equal(0f, arrow.GetComponent<CanvasGroup>().alpha);
    }

    [Fact]
    public void AnimatedLineStepsThroughTheSheetsTiles()
    {
        var line = new GameObject("Line", typeof(Renderer), typeof(AnimatedLine));
        line.GetComponent<Renderer>().sharedMaterial = new Material(Shader.Find("Standard"));
        Frames(21, 0.05f);
        Material material = line.GetComponent<Renderer>().material;
        // 1.05 s at 30 frames a second is frame 31: column 3, row 7.
        Assert.Equal<Vector3>(new Vector3(0.25f, 0.0625f), material.GetTextureScale("_MainTex"));
        // Column 3 gives x = 3 × 0.25 = 0.75, and row 7, counted from the top, gives y = 1 - 8 ×
        // 0.0625 = 0.5.
        Assert.Equal<Vector3>(new Vector3(0.75f, 0.5f), material.GetTextureOffset("_MainTex"));
        // 2.2 s is frame 66, which wraps to frame 2 of the 64.
        Frames(23, 0.05f);
        // Frame 2 is column 2, row 0: x = 0.5 and y = 1 - 0.0625 = 0.9375.
        Assert.Equal<Vector3>(new Vector3(0.5f, 0.9375f), material.GetTextureOffset("_MainTex"));
    }

    [Fact]
    public void WheelSpinsWithTheArrowKeysAndPassesAClampedMotion()
    {
        var blur = new GameObject("Motion Blur", typeof(Renderer)).GetComponent<Renderer>();
        blur.sharedMaterial = new Material(Shader.Find("Standard"));
        var wheel = new GameObject("Wheel", typeof(Rigidbody), typeof(ExampleWheelController)).GetComponent<ExampleWheelController>();
        wheel.acceleration = 20;
        wheel.motionVectorRenderer = blur;
        int motion = Shader.PropertyToID("_MotionAmount");

        EngineHost.SetKey(KeyCode.UpArrow, true);
        Frames(10, 0.05f);
        // Acceleration 20 over 10 frames of 0.05 s gives -10 on x while Up is held, with 0.1
        // passed as _MotionAmount.
        Assert.Equal(-10f, wheel.GetComponent<Rigidbody>().angularVelocity.x, 3);
        Assert.Equal(0.1f, blur.material.GetFloat(motion), 3);
        Frames(40, 0.05f);
        // 40 more frames take the spin on to -50, but the motion amount stops at 0.25.
        Assert.Equal(0.25f, blur.material.GetFloat(motion));

        EngineHost.SetKey(KeyCode.UpArrow, false);
        EngineHost.SetKey(KeyCode.DownArrow, true);
        Frames(60, 0.05f);
        // Three seconds of Down at the same rate take the spin from -50 to +10, and the motion
        // amount turns negative with it.
        Assert.Equal(10f, wheel.GetComponent<Rigidbody>().angularVelocity.x, 3);
        Assert.Equal(-0.1f, blur.material.GetFloat(motion), 3);
    }

    [Fact]
    public void FadeOutLowersTheVolumeThenStopsAndRestoresIt()
    {
        Start();
        // The game's engine sound, with GameManager beside it; the menu keeps the game from touching it.
        AudioSource source = Game.GetComponent<AudioSource>();
        source.Play();
        source.FadeOut(1f);
        Run(0.5f);
        // Halfway through the 1 s fade the volume is near 0.5 and the sound still plays; once the
        // fade ends the source is stopped and its volume is back at 1.
        Assert.Equal(0.5f, source.volume, 1);
        Assert.True(source.isPlaying);
        Run(0.6f);
        Assert.False(source.isPlaying);
        Assert.Equal(1f, source.volume);

        // A speaker on a bare GameObject is still playing at full volume after the same fade time.
        var alone = new GameObject("Speaker", typeof(AudioSource)).GetComponent<AudioSource>();
        alone.Play();
        alone.FadeOut(1f);
        Run(1.2f);
        Assert.True(alone.isPlaying);
        Assert.Equal(1f, alone.volume);
    }

    [Fact]
    public void MaterialFactoryKeepsOneMaterialPerShaderUntilDisposed()
    {
        // The shader has to be declared with the engine first; Get on an undeclared name throws
        // ArgumentException.
        EngineHost.DeclareShader("Hidden/Post FX/Bloom");
        var factory = new MaterialFactory();
        Material bloom = factory.Get("Hidden/Post FX/Bloom");
        // The material is named from the shader, flagged DontSave and handed back again for the
        // same name.
        Assert.Equal("PostFX - Bloom", bloom.name);
        Assert.Equal(HideFlags.DontSave, bloom.hideFlags);
        Assert.Same(bloom, factory.Get("Hidden/Post FX/Bloom"));
        Assert.Throws<ArgumentException>(() => factory.Get("Hidden/Missing"));

        // The destroy from Dispose shows after one engine step, so the == null check comes after a
        // frame, and the next Get builds a new material.
        factory.Dispose();
        Frames(1, 0.05f);
        Assert.True(bloom == null);
        Assert.NotSame(bloom, factory.Get("Hidden/Post FX/Bloom"));
    }
}
