/*
 * Tests visual and audio components one at a time: each test builds GameObjects by hand, sets
 * public fields, advances EngineLoop frames with explicit time steps and reads back transforms,
 * materials, renderers or audio. Add sets fields on an inactive object before activating it,
 * MainCamera adds a camera tagged as main, R rounds float samples to three places so sequences
 * compare exactly, and Near accepts vectors within 1e-3. The constructor gives every test a fresh
 * world.
 */
using System;
using System.IO;
using UnityEngine;
using Values;
using Xunit;

public class EffectsTests
{
    public EffectsTests()
    {
        EngineLoop.Reset(Path.Combine(Path.GetTempPath(), "effects_tests"));
    }

    // Adds a script with its fields set before Awake and OnEnable, as a scene does.
    static T Add<T>(GameObject go, Action<T> set) where T : Component
    {
        go.SetActive(false);
        T c = go.AddComponent<T>();
        set(c);
        go.SetActive(true);
        return c;
    }

    static GameObject Go(string name, GameObject parent = null, float x = 0, float y = 0, float z = 0)
    {
        GameObject go = new GameObject(name);
        // Position is set after parenting, so x, y, z are world coordinates.
        go.transform.parent = parent == null ? null : parent.transform;
        go.transform.position = new Vector3(x, y, z);
        return go;
    }

    static Transform MainCamera(GameObject parent = null)
    {
        GameObject go = Go("Camera", parent);
        // Camera.main finds a camera by this tag.
        go.tag = "MainCamera";
        go.AddComponent<Camera>();
        return go.transform;
    }

    static void Near(Vector3 expected, Vector3 actual)
    {
        Assert.True(Vector3.Distance(expected, actual) < 1e-3f);
    }

    static float[] R(params float[] v)
    {
        return Array.ConvertAll(v, x => (float)Math.Round(x, 3));
    }

    static Renderer Rend(GameObject go, string mat)
    {
        Renderer r = go.AddComponent<MeshRenderer>();
        // Each call makes a fresh material, so renderers share one only where a test assigns it.
        r.sharedMaterial = new Material(Shader.Find(mat));
        return r;
    }

    // Size-2 box: auto fades over squared distance 2..6; m_minDist..m_maxDist 0..2 over 0..4.
    [Theory]
    [InlineData(true, 2f, 0.5f)]
    [InlineData(false, 1f, 0.25f)]
    [InlineData(true, 1f, 0f)]
    public void AlphaControl_FollowsCameraDistance(bool auto, float dist, float alpha)
    {
        // Auto at distance 2 gives squared 4, (4 − 2)/(6 − 2) = 0.5; manual at distance 1 gives 1
        // on 0..4, 0.25; auto at distance 1 falls below 2, so alpha 0 disables the renderer and
        // leaves the tint at 0.8.
        MainCamera().position = new Vector3(0, 0, dist);
        GameObject go = Go("fx");
        // Corners at −1 and +1 give bounds of size 2.
        go.AddComponent<MeshFilter>().sharedMesh = new Mesh { vertices = new[] { new Vector3(-1, -1, -1), Vector3.one } };
        Renderer r = Rend(go, "fx");
        r.sharedMaterial.SetColor("_TintColor", new Color(1, 1, 1, 0.8f));
        AlphaControl ac = go.AddComponent<AlphaControl>();
        ac.m_auto = auto;
        ac.m_minDist = 0f;
        ac.m_maxDist = 2f;
        EngineLoop.Frame();
        Assert.Equal(alpha > 0f, r.enabled);
        Assert.Equal(alpha > 0f ? 0.8f * alpha : 0.8f, r.material.GetColor("_TintColor").a, 4);
    }

    [Fact]
    public void RandomStart_AnimationStatesAndAnimatorState()
    {
        GameObject go = Go("unit");
        Animation anim = go.AddComponent<Animation>();
        anim.AddClip(new AnimationClip(), "a");
        anim.AddClip(new AnimationClip(), "b");
        go.AddComponent<AnimationRandomStart>();
        Animator animator = go.AddComponent<Animator>();
        go.AddComponent<AnimatorRandomStart>().animationName = "idle";
        EngineLoop.Frame();
        foreach (AnimationState s in anim)
        {
            // Each clip starts at a random normalized time above zero, up to 1.
            Assert.InRange(s.normalizedTime, 1e-7f, 1f);
        }
        AnimatorStateInfo info = animator.GetCurrentAnimatorStateInfo(0);
        Assert.True(info.IsName("idle") && info.normalizedTime > 0 && info.normalizedTime <= 1);
    }

    [Fact]
    public void AnimationTimeDelay_PlaysAfterDelay()
    {
        GameObject rig = Go("rig");
        Animation anim = rig.AddComponent<Animation>();
        MainCamera(Go("arm", rig));
        AnimationTimeDelay d = Add<AnimationTimeDelay>(Go("fx"), c => { c.timeDelay = 0.5f; c.clip = new AnimationClip(); });
        EngineLoop.Frame(0.3f);
        // At 0.3 s the 0.5 s delay has not passed; by 0.6 s the clip plays on the rig as
        // Camera_skill.
        Assert.False(anim.IsPlaying("Camera_skill"));
        EngineLoop.Frame(0.3f);
        Assert.True(anim.IsPlaying("Camera_skill"));
        UnityEngine.Object.Destroy(d.gameObject);
        // Destroying the delay removes the clip it added.
        Assert.Null(anim.GetClip("Camera_skill"));
    }

    [Fact]
    public void RotateAroundPivot_TurnsAboutWorldYEachFrame()
    {
        GameObject go = Go("moon", null, 3, 1);
        CP_RotateAroundPivot rot = go.AddComponent<CP_RotateAroundPivot>();
        rot.m_pivot = new Vector3(2, 0, 0);
        rot.m_rotSpeed = 90f;
        EngineLoop.Frame();
        // The offset (1, 1, 0) from the pivot, turned 90° about world Y, becomes (0, 1, −1), so
        // the moon ends at (2, 1, −1).
        Near(new Vector3(2, 1, -1), go.transform.position);
    }

    [Fact]
    public void SkinnedMeshCombiner_ChildPerMaterial()
    {
        GameObject root = Go("hero", null, 5);
        Material body = new Material(Shader.Find("body")), horse = new Material(Shader.Find("horse"));
        // Materials body, horse, body yield two children, one per material.
        foreach (Material m in new[] { body, horse, body })
        {
            SkinnedMeshRenderer smr = Go("part", root, 5, 1).AddComponent<SkinnedMeshRenderer>();
            smr.sharedMesh = new Mesh { vertices = new[] { Vector3.zero, Vector3.up, Vector3.right }, triangles = new[] { 0, 1, 2 } };
            smr.sharedMaterial = m;
        }
        Add<CP_SkinnedMeshCombiner>(root, c => { c.m_planarShadowHeight = 0.3f; c.m_planarShadowColor = new Color(1, 0, 0); });
        EngineLoop.Frame();
        PlanarShadow[] shadows = root.GetComponentsInChildren<PlanarShadow>();
        SkinnedMeshRenderer first = shadows[0].GetComponent<SkinnedMeshRenderer>();
        Assert.Equal(2, shadows.Length);
        Assert.Same(body, first.sharedMaterial);
        Assert.Equal(new[] { 0, 1, 2, 3, 4, 5 }, first.sharedMesh.triangles);
        // Vertex 4 is the second body part's Vector3.up; that part sits 1 above the root, so it
        // lands at (0, 2, 0).
        Near(new Vector3(0, 2, 0), first.sharedMesh.vertices[4]);
        Assert.Equal((0.3f, new Color(1, 0, 0)), (shadows[1].SHADOW_ATTITUDE_OFFSET, shadows[1].ShadowColor));
        // Only the first child gets a FakeShadow; both get the planar shadow height and colour.
        Assert.Equal(QualityLevel.Low, first.GetComponent<FakeShadow>().qualityLevel);
        Assert.Null(shadows[1].GetComponent<FakeShadow>());
        Near(new Vector3(5, 0, 0), first.transform.position);
    }

    [Fact]
    public void SliderCtrl_SlidesAfterDelayOverTimeLeft()
    {
        GameObject go = Go("bar");
        UISprite sprite = go.AddComponent<UISprite>();
        CP_SliderCtrl s = go.AddComponent<CP_SliderCtrl>();
        s.Init(0.2f, 0.1f);
        s.SetTarget(0.8f, 1f, 0.5f);
        float[] fills = new float[5];
        for (int i = 0; i < 5; i++)
        {
            EngineLoop.Frame(0.25f);
            fills[i] = sprite.fillAmount;
        }
        // The fill holds 0.2 through the 0.5 s delay, then moves to 0.8 over the 0.5 s left of the
        // 1 s; at 0.75 s it is 0.2 + 0.6 · 0.5 = 0.5.
        Assert.Equal(new[] { 0.2f, 0.2f, 0.5f, 0.8f, 0.8f }, R(fills));
    }

    // A rise of no more than minDiff is set at once.
    [Fact]
    public void SliderCtrl_SmallChangeIsImmediate()
    {
        GameObject go = Go("bar");
        UITexture tex = go.AddComponent<UITexture>();
        CP_SliderCtrl s = Add<CP_SliderCtrl>(go, c => c.sliderType = CP_SliderCtrl.SLIDER_TYPE.Texture);
        s.Init(0.2f, 0.1f);
        // A rise of 0.05 is within Init's 0.1, so the texture fill jumps at once, with no frame.
        s.SetTarget(0.25f, 1f, 0f);
        Assert.Equal(0.25f, tex.fillAmount, 4);
    }

    [Fact]
    public void Swing_PingPongsPositionAndRotationAboutStart()
    {
        GameObject go = Go("flag", null, 1);
        go.transform.rotation = Quaternion.Euler(0, 10, 0);
        CP_SwingAroundPosition p = go.AddComponent<CP_SwingAroundPosition>();
        CP_SwingAroundAxis a = go.AddComponent<CP_SwingAroundAxis>();
        p.xRange = 1f;
        a.yRange = 40f;
        p.duration = a.duration = 1f;
        float[] xy = new float[8];
        for (int i = 0; i < 4; i++)
        {
            EngineLoop.Frame(0.5f);
            xy[i] = go.transform.position.x;
            xy[i + 4] = go.transform.rotation.eulerAngles.y;
        }
        // One duration in, position reaches 1 + 1 = 2 and yaw 10 + 40 = 50.
        Assert.Equal(new[] { 1.5f, 2f, 2.05f, 1.55f, 30f, 50f, 52f, 32f }, R(xy));
    }

    [Fact]
    public void UniqueResourceLoader_SharesOneCountedClone()
    {
        GameObject proto = Go("proto"), a = Go("a", null, 10), b = Go("b", null, 0, 5);
        CP_UniqueResourceLoader la = Add<CP_UniqueResourceLoader>(Go("la"), l => { l.mUnique.proto = proto; l.mUnique.parent = a.transform; l.mUnique.localPosition = Vector3.one; });
        CP_UniqueResourceLoader lb = Add<CP_UniqueResourceLoader>(Go("lb"), l => { l.mUnique.proto = proto; l.mUnique.parent = b.transform; l.mUnique.localPosition = Vector3.up; });
        // Both loaders share one clone, placed under b by the later loader: (0, 5, 0) + (0, 1, 0).
        Transform clone = b.transform.GetChild(0);
        Assert.Equal(0, a.transform.childCount);
        Near(new Vector3(0, 6, 0), clone.position);
        GameObject c = Go("lc");
        CP_UniqueResourceLoader lc = Add<CP_UniqueResourceLoader>(c, l => { l.mUnique.proto = proto; l.mUnique.parent = Go("node", c).transform; });
        UnityEngine.Object.Destroy(lc);
        UnityEngine.Object.Destroy(c);
        // The third loader's release leaves the clone alive; a GameObject converts to false only
        // once destroyed.
        Assert.True(clone.gameObject);
        UnityEngine.Object.Destroy(la);
        // With la gone the clone sits at a plus la's offset: (10, 0, 0) + (1, 1, 1).
        Near(new Vector3(11, 1, 1), clone.position);
        UnityEngine.Object.Destroy(lb);
        Assert.False(clone.gameObject);
    }

    [Fact]
    public void ZoomInOut_PinchSetsRateBetweenLimits()
    {
        CP_ZoomInOut z = Go("cam").AddComponent<CP_ZoomInOut>();
        z.m_kZoomOutNormal = 50f;
        float[] scales = new float[4];
        for (int i = 0; i < 4; i++)
        {
            float spread = new[] { 0f, 100f, 150f, 400f }[i];
            // Frame 0 has no touches; the others hold one touch at the origin and one moved to the
            // spread.
            EngineLoop.SetTouches(i == 0 ? new Touch[0] : new[] { new Touch(), new Touch { position = new Vector2(spread, 0), phase = TouchPhase.Moved } });
            EngineLoop.Frame();
            scales[i] = z.GetScale();
        }
        // The rate stays 40/90 with no pinch and at spread 100, reaches 65/90 at 150 and caps at 1
        // by 400.
        Assert.Equal(R(40f / 90f, 40f / 90f, 65f / 90f, 1f), R(scales));
        z.Reset();
        Assert.Equal(0f, z.GetScale());
    }

    [Fact]
    public void Billboards_TurnToMainCameraEveryFrame()
    {
        Transform cam = MainCamera();
        Transform facing = Go("hp").AddComponent<CameraFacingBillboard>().transform;
        Transform look = Go("name", null, 3).AddComponent<LookAtCameraBillboard>().transform;
        EngineLoop.Frame();
        cam.rotation = Quaternion.Euler(0, 90, 0);
        cam.position = new Vector3(3, 5, 0);
        EngineLoop.Frame();
        // The camera turned 90° about Y faces +x: the facing billboard points the opposite way,
        // −x, while the look-at billboard at (3, 0, 0) points up at the camera at (3, 5, 0).
        Near(new Vector3(-1, 0, 0), facing.rotation * Vector3.forward);
        Near(Vector3.up, look.rotation * Vector3.forward);
    }

    [Fact]
    public void FOVConverter_ConvertsBothWays()
    {
        FOVConverter f = Go("fov").AddComponent<FOVConverter>();
        f.screenWidth = 1920;
        f.screenHeight = 1080;
        f.fov = 60;
        f.MaxToUnityFov();
        // The numbers match turning a horizontal angle into a vertical one at 1920×1080:
        // 2·atan(tan 30° · 1080/1920) ≈ 35.98, and back to 60.
        Assert.Equal(36f, f.resultFov, 0);
        f.fov = f.resultFov;
        f.UnityToMaxFov();
        Assert.Equal(60f, f.resultFov, 3);
    }

    [Fact]
    public void ParticleScale_ScalesFromOriginalsWithParent()
    {
        GameObject parent = Go("holder"), fx = Go("fx", parent);
        ParticleSystem p = Go("sparks", fx).AddComponent<ParticleSystem>();
        ParticleScale ps = fx.AddComponent<ParticleScale>();
        float[] sizes = new float[3];
        for (int i = 0; i < 3; i++)
        {
            ps.Scale = i == 0 ? 2f : 3f;
            ps.ScalingWithParentLocalScale = i == 2;
            parent.transform.localScale = Vector3.one * (i == 2 ? 2f : 1f);
            EngineLoop.Frame();
            sizes[i] = p.startSize;
        }
        // Scales apply to the values first read, not compounded: 2, then 3, then 3 times the
        // parent's 2 gives 6.
        Assert.Equal(new[] { 2f, 3f, 6f }, sizes);
        // Speed and length scale take the same factor 6 from Unity's defaults of 5 and 2.
        Assert.Equal(R(30f, 12f), R(p.startSpeed, p.GetComponent<ParticleSystemRenderer>().lengthScale));
    }

    [Fact]
    public void SetRenderQueue_OwnCopiesAtBasePlusOffset()
    {
        GameObject go = Go("fx");
        Renderer r1 = Rend(go, "glow"), r2 = Go("c", go).AddComponent<MeshRenderer>();
        Material shared = r2.sharedMaterial = r1.sharedMaterial;
        SetRenderQueue q = go.AddComponent<SetRenderQueue>();
        q.mRendererQueue = 2;
        EngineLoop.Frame();
        // Each renderer gets its own copy at 3002, offset 2 included, while the shared material
        // keeps 2000.
        Assert.Equal(3002, r1.sharedMaterial.renderQueue);
        Assert.NotSame(r1.sharedMaterial, r2.sharedMaterial);
        Assert.Equal(2000, shared.renderQueue);
        Material first = r1.sharedMaterial;
        q.mBaseRenderQueue = 2500;
        // ResetData makes new copies at 2500 + 2 and destroys the old ones.
        q.ResetData();
        Assert.Equal(2502, r2.sharedMaterial.renderQueue);
        Assert.False(first);
        first = r2.sharedMaterial;
        UnityEngine.Object.Destroy(go);
        Assert.False(first);
    }

    [Fact]
    public void SimpleWaterUpdater_WaveOffsetMovesWithLevelTime()
    {
        Renderer r = Rend(Go("sea"), "water");
        Material m = r.sharedMaterial;
        m.SetVector("WaveSpeed", new Vector4(1, 2, 3, 4));
        m.SetFloat("_WaveScale", 0.5f);
        r.gameObject.AddComponent<SimpleWaterUpdater>();
        // At 2 s the offsets equal speed · 0.5 · t / 20, with z and w further scaled by 0.4 and
        // 0.45: x = 1 · 0.5 · 2 / 20 = 0.05, z = 3 · 0.5 · 2 / 20 · 0.4 = 0.06.
        EngineLoop.Frame(2f);
        Vector4 o = m.GetVector("_WaveOffset");
        Assert.Equal(new[] { 0.05f, 0.1f, 0.06f, 0.09f }, R(o.x, o.y, o.z, o.w));
        // At 202 s x would be 5.05 and y 10.1; the offsets wrap to their fractional parts.
        EngineLoop.Frame(200f);
        o = m.GetVector("_WaveOffset");
        Assert.Equal(new[] { 0.05f, 0.1f }, R(o.x, o.y));
    }

    [Fact]
    public void SoldireAudio_LoopsMoveSound_StopsOnNullName()
    {
        string path = ResourcePaths.AudioPath.SOLDIER_MOVE_AUDIO[1];
        AudioClip clip = new AudioClip();
        EngineLoop.RegisterResource(path, () => clip);
        GameObject go = Go("audio");
        AudioSource src = go.AddComponent<AudioSource>();
        SoldireAudio sa = go.AddComponent<SoldireAudio>();
        sa.Init(EMILITYPE.MT_GONG);
        Assert.Same(clip, sa.cachedClipDic[path]);
        // PlaySound reactivates the inactive object and loops the cached clip.
        go.SetActive(false);
        sa.PlaySound(path);
        Assert.True(go.activeSelf && src.isPlaying && src.loop && src.clip == clip);
        sa.SetVolume(0.3f);
        Assert.Equal(0.3f, src.volume);
        // The name "null" stops playback, clears the clip and hides the object.
        sa.PlaySound("null");
        Assert.False(go.activeSelf || src.isPlaying || src.clip != null);
    }

    [Fact]
    public void UIConstraintPos_PinsChildrenToOrigin()
    {
        GameObject go = Go("root", null, 5, 5, 5);
        GameObject c = Go("c", go, 6, 6, 6);
        go.AddComponent<UIConstraintPos>();
        EngineLoop.Frame();
        Near(Vector3.zero, c.transform.position);
    }

    [Fact]
    public void Delay_HidesThenShows_SetDelayTimeRestarts()
    {
        GameObject go = Go("fx");
        Delay d = Add<Delay>(go, c => c.delayTime = 0.5f);
        // With delayTime set before enabling, the object hides itself as it activates.
        Assert.False(go.activeSelf);
        EngineLoop.Frame(0.2f);
        // SetDelayTime restarts the wait: 0.6 s later the 1 s delay still hides the object, 1.2 s
        // later it shows.
        d.SetDelayTime(1f);
        EngineLoop.Frame(0.6f);
        Assert.False(go.activeSelf);
        EngineLoop.Frame(0.6f);
        Assert.True(go.activeSelf);
        go.SetActive(false);
        go.SetActive(true);
        // Re-enabling restarts the delay and hides the object again.
        Assert.False(go.activeSelf);
    }
}
