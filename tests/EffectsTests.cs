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

    static GameObject Go(string name, GameObject parent = null)
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent == null ? null : parent.transform;
        return go;
    }

    static Transform MainCamera(GameObject parent = null)
    {
        GameObject go = Go("Camera", parent);
        go.tag = "MainCamera";
        go.AddComponent<Camera>();
        return go.transform;
    }

    static void Frames(int n, float dt = 1f / 30)
    {
        for (int i = 0; i < n; i++)
        {
            EngineLoop.Frame(dt);
        }
    }

    static void Near(Vector3 expected, Vector3 actual)
    {
        Assert.True((expected - actual).magnitude < 1e-3f, expected.x + "," + expected.y + "," + expected.z + " != " + actual.x + "," + actual.y + "," + actual.z);
    }

    static Material Mat(string name)
    {
        return new Material(Shader.Find(name));
    }

    // Size-2 box: auto range is squared distance 2..6; manual 0..2 is squared distance 0..4.
    [Theory]
    [InlineData(true, 2f, 0.5f)]
    [InlineData(false, 1f, 0.25f)]
    [InlineData(true, 1f, 0f)]
    public void AlphaControl_AlphaFollowsCameraDistance(bool auto, float dist, float alpha)
    {
        Transform cam = MainCamera();
        GameObject go = Go("fx");
        go.AddComponent<MeshFilter>().sharedMesh = new Mesh { vertices = new[] { -Vector3.one, Vector3.one } };
        Renderer r = go.AddComponent<MeshRenderer>();
        r.sharedMaterial = Mat("fx");
        r.sharedMaterial.SetColor("_TintColor", new Color(1, 1, 1, 0.8f));
        AlphaControl ac = go.AddComponent<AlphaControl>();
        ac.m_auto = auto;
        ac.m_minDist = 0f;
        ac.m_maxDist = 2f;
        cam.position = new Vector3(0, 0, dist);
        EngineLoop.Frame();
        Assert.Equal(alpha > 0f, r.enabled);
        if (alpha > 0f)
        {
            Assert.Equal(0.8f * alpha, r.material.GetColor("_TintColor").a, 4);
        }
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
            Assert.InRange(s.normalizedTime, 1e-7f, 1f);
        }
        Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("idle"));
        Assert.InRange(animator.GetCurrentAnimatorStateInfo(0).normalizedTime, 1e-7f, 1f);
    }

    [Fact]
    public void AnimationTimeDelay_PlaysCameraSkillAfterDelay_RemovesOnDestroy()
    {
        GameObject rig = Go("rig");
        Animation anim = rig.AddComponent<Animation>();
        MainCamera(Go("arm", rig));
        AnimationTimeDelay d = Add<AnimationTimeDelay>(Go("fx"), c => { c.timeDelay = 0.5f; c.clip = new AnimationClip(); });
        Frames(10);
        Assert.NotNull(anim.GetClip("Camera_skill"));
        Assert.False(anim.IsPlaying("Camera_skill"));
        Frames(10);
        Assert.True(anim.IsPlaying("Camera_skill"));
        UnityEngine.Object.Destroy(d.gameObject);
        Assert.Null(anim.GetClip("Camera_skill"));
    }

    [Fact]
    public void RotateAroundPivot_TurnsAboutWorldYEachFrame()
    {
        GameObject go = Go("moon");
        go.transform.position = new Vector3(3, 1, 0);
        CP_RotateAroundPivot rot = go.AddComponent<CP_RotateAroundPivot>();
        rot.m_pivot = new Vector3(2, 0, 0);
        rot.m_rotSpeed = 90f;
        EngineLoop.Frame();
        Near(new Vector3(2, 1, -1), go.transform.position);
        EngineLoop.Frame();
        Near(new Vector3(1, 1, 0), go.transform.position);
    }

    [Fact]
    public void SkinnedMeshCombiner_OneShadowedChildPerMaterial()
    {
        GameObject root = Go("hero");
        root.transform.position = new Vector3(5, 0, 0);
        Material body = Mat("body"), horse = Mat("horse");
        foreach (Material m in new[] { body, horse, body })
        {
            GameObject part = Go("part", root);
            part.transform.localPosition = new Vector3(0, 1, 0);
            SkinnedMeshRenderer smr = part.AddComponent<SkinnedMeshRenderer>();
            smr.sharedMesh = new Mesh { vertices = new[] { Vector3.zero, Vector3.up, Vector3.right }, triangles = new[] { 0, 1, 2 } };
            smr.sharedMaterial = m;
        }
        CP_SkinnedMeshCombiner c = root.AddComponent<CP_SkinnedMeshCombiner>();
        c.m_planarShadowColor = new Color(1, 0, 0);
        c.m_planarShadowHeight = 0.3f;
        EngineLoop.Frame();
        PlanarShadow[] shadows = root.GetComponentsInChildren<PlanarShadow>();
        Assert.Equal(2, shadows.Length);
        SkinnedMeshRenderer first = shadows[0].GetComponent<SkinnedMeshRenderer>();
        Assert.Same(body, first.sharedMaterial);
        Assert.Same(horse, shadows[1].GetComponent<SkinnedMeshRenderer>().sharedMaterial);
        Assert.Equal(new[] { 0, 1, 2, 3, 4, 5 }, first.sharedMesh.triangles);
        Near(new Vector3(0, 2, 0), first.sharedMesh.vertices[4]);
        Assert.Equal(0.3f, shadows[1].SHADOW_ATTITUDE_OFFSET);
        Assert.Equal(1f, shadows[1].ShadowColor.r);
        Assert.Equal(QualityLevel.Medium, shadows[0].qualityLevel);
        Assert.Equal(QualityLevel.Low, first.GetComponent<FakeShadow>().qualityLevel);
        Assert.Null(shadows[1].GetComponent<FakeShadow>());
        Near(new Vector3(5, 0, 0), root.transform.position);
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
        Frames(2, 0.25f);
        Assert.Equal(0.2f, sprite.fillAmount, 4);
        Frames(1, 0.25f);
        Assert.Equal(0.5f, sprite.fillAmount, 4);
        Frames(2, 0.25f);
        Assert.Equal(0.8f, sprite.fillAmount, 4);
    }

    // Only a rise larger than minDiff slides; anything else is set at once.
    [Theory]
    [InlineData(0.25f, 0.25f)]
    [InlineData(0.1f, 0.1f)]
    [InlineData(0.8f, 0.2f)]
    public void SliderCtrl_SetTarget_SmallOrFallingChangeIsImmediate(float target, float fillNow)
    {
        GameObject go = Go("bar");
        UITexture tex = go.AddComponent<UITexture>();
        Add<CP_SliderCtrl>(go, c => c.sliderType = CP_SliderCtrl.SLIDER_TYPE.Texture).Init(0.2f, 0.1f);
        go.GetComponent<CP_SliderCtrl>().SetTarget(target, 1f, 0f);
        Assert.Equal(fillNow, tex.fillAmount, 4);
    }

    [Fact]
    public void SwingAroundPosition_PingPongsAboutStart()
    {
        GameObject go = Go("flag");
        go.transform.position = new Vector3(1, 0, 0);
        CP_SwingAroundPosition s = go.AddComponent<CP_SwingAroundPosition>();
        s.xRange = 1f;
        s.duration = 1f;
        float[] xs = new float[4];
        for (int i = 0; i < 4; i++)
        {
            EngineLoop.Frame(0.5f);
            xs[i] = go.transform.position.x;
        }
        Assert.Equal(new[] { 1.5f, 2f, 2.05f, 1.55f }, xs, new FloatEq());
    }

    [Fact]
    public void SwingAroundAxis_EasesRotationAboutStart()
    {
        GameObject go = Go("lamp");
        go.transform.rotation = Quaternion.Euler(0, 10, 0);
        CP_SwingAroundAxis s = go.AddComponent<CP_SwingAroundAxis>();
        s.yRange = 40f;
        s.duration = 1f;
        s.moveType = MathUtils.EaseType.EaseIn;
        EngineLoop.Frame(0.5f);
        Assert.Equal(10f + (-40f + 80f * 0.5625f), go.transform.rotation.eulerAngles.y, 2);
    }

    [Theory]
    [InlineData(MathUtils.EaseType.Linear, 0.25f, 0.25f)]
    [InlineData(MathUtils.EaseType.EaseIn, 0.5f, 0.25f)]
    [InlineData(MathUtils.EaseType.EaseOut, 0.5f, 0.75f)]
    [InlineData(MathUtils.EaseType.EaseInOut, 0.25f, 0.125f)]
    [InlineData(MathUtils.EaseType.EaseInOut, 0.75f, 0.875f)]
    public void Ease_Curves(MathUtils.EaseType type, float ratio, float expected)
    {
        Assert.Equal(2f + 4f * expected, MathUtils.ease(2f, 6f, ratio, type), 5);
    }

    [Fact]
    public void UniqueResourceLoader_SharesOneCountedClone()
    {
        GameObject proto = Go("proto");
        GameObject a = Go("a"), b = Go("b");
        a.transform.position = new Vector3(10, 0, 0);
        b.transform.position = new Vector3(0, 5, 0);
        CP_UniqueResourceLoader la = Add<CP_UniqueResourceLoader>(Go("la"), l => { l.mUnique.proto = proto; l.mUnique.parent = a.transform; l.mUnique.localPosition = Vector3.one; });
        CP_UniqueResourceLoader lb = Add<CP_UniqueResourceLoader>(Go("lb"), l => { l.mUnique.proto = proto; l.mUnique.parent = b.transform; l.mUnique.localPosition = Vector3.up; });
        Transform clone = b.transform.GetChild(0);
        Assert.Equal(0, a.transform.childCount);
        Near(new Vector3(0, 6, 0), clone.position);
        UnityEngine.Object.Destroy(la);
        Assert.True(clone.gameObject);
        Near(new Vector3(11, 1, 1), clone.position);
        UnityEngine.Object.Destroy(lb);
        Assert.False(clone.gameObject);
    }

    [Fact]
    public void ZoomInOut_PinchSetsRateBetweenLimits()
    {
        CP_ZoomInOut z = Go("cam").AddComponent<CP_ZoomInOut>();
        z.m_kZoomOutNormal = 50f;
        EngineLoop.Frame();
        Assert.Equal(40f / 90f, z.GetScale(), 4);
        Pinch(100f, TouchPhase.Began);
        Pinch(150f, TouchPhase.Moved);
        Assert.Equal(65f / 90f, z.GetScale(), 4);
        Pinch(400f, TouchPhase.Moved);
        Assert.Equal(1f, z.GetScale(), 4);
        z.Reset();
        Assert.Equal(0f, z.GetScale(), 4);
    }

    static void Pinch(float spread, TouchPhase phase)
    {
        EngineLoop.SetTouches(new Touch { position = new Vector2(0, 0), phase = phase }, new Touch { position = new Vector2(spread, 0), phase = phase });
        EngineLoop.Frame();
    }

    [Fact]
    public void Billboards_TurnToMainCameraEveryFrame()
    {
        Transform cam = MainCamera();
        GameObject facing = Go("hp");
        facing.AddComponent<CameraFacingBillboard>();
        GameObject look = Go("name");
        look.transform.position = new Vector3(3, 0, 0);
        look.AddComponent<LookAtCameraBillboard>();
        cam.position = new Vector3(0, 0, -10);
        EngineLoop.Frame();
        Near(Vector3.back, facing.transform.rotation * Vector3.forward);
        Near(new Vector3(-3, 0, -10).normalized, look.transform.rotation * Vector3.forward);
        cam.rotation = Quaternion.Euler(0, 90, 0);
        cam.position = new Vector3(3, 5, 0);
        EngineLoop.Frame();
        Near(new Vector3(-1, 0, 0), facing.transform.rotation * Vector3.forward);
        Near(Vector3.up, look.transform.rotation * Vector3.forward);
    }

    [Fact]
    public void FOVConverter_ConvertsBothWays()
    {
        FOVConverter f = Go("fov").AddComponent<FOVConverter>();
        f.screenWidth = 1920;
        f.screenHeight = 1080;
        f.fov = 60;
        f.MaxToUnityFov();
        Assert.Equal(36f, f.resultFov, 0);
        f.fov = f.resultFov;
        f.UnityToMaxFov();
        Assert.Equal(60f, f.resultFov, 3);
    }

    [Fact]
    public void ParticleScale_ScalesFromOriginalsWithParent()
    {
        GameObject parent = Go("holder");
        GameObject fx = Go("fx", parent);
        ParticleSystem child = Go("sparks", fx).AddComponent<ParticleSystem>();
        ParticleScale ps = fx.AddComponent<ParticleScale>();
        ps.Scale = 2f;
        EngineLoop.Frame();
        Assert.Equal(new[] { 2f, 10f, 4f }, new[] { child.startSize, child.startSpeed, child.GetComponent<ParticleSystemRenderer>().lengthScale });
        ps.Scale = 3f;
        EngineLoop.Frame();
        Assert.Equal(3f, child.startSize);
        parent.transform.localScale = Vector3.one * 2f;
        ps.ScalingWithParentLocalScale = true;
        EngineLoop.Frame();
        Assert.Equal(new[] { 6f, 30f, 12f }, new[] { child.startSize, child.startSpeed, child.GetComponent<ParticleSystemRenderer>().lengthScale });
    }

    [Fact]
    public void SetRenderQueue_OwnCopiesAtBasePlusOffset()
    {
        GameObject go = Go("fx");
        Material shared = Mat("glow");
        Renderer r1 = go.AddComponent<MeshRenderer>(), r2 = Go("c", go).AddComponent<MeshRenderer>();
        r1.sharedMaterial = r2.sharedMaterial = shared;
        SetRenderQueue q = go.AddComponent<SetRenderQueue>();
        q.mRendererQueue = 2;
        EngineLoop.Frame();
        Assert.Equal(3002, r1.sharedMaterial.renderQueue);
        Assert.Equal(3002, r2.sharedMaterial.renderQueue);
        Assert.NotSame(r1.sharedMaterial, r2.sharedMaterial);
        Assert.Equal(2000, shared.renderQueue);
        q.mBaseRenderQueue = 2500;
        q.ResetData();
        Assert.Equal(2502, r2.sharedMaterial.renderQueue);
    }

    [Fact]
    public void SimpleWaterUpdater_WaveOffsetMovesWithLevelTime()
    {
        Renderer r = Go("sea").AddComponent<MeshRenderer>();
        r.sharedMaterial = Mat("water");
        r.sharedMaterial.SetVector("WaveSpeed", new Vector4(1, 2, 3, 4));
        r.sharedMaterial.SetFloat("_WaveScale", 0.5f);
        r.gameObject.AddComponent<SimpleWaterUpdater>();
        EngineLoop.Frame(2f);
        Vector4 o = r.sharedMaterial.GetVector("_WaveOffset");
        Assert.Equal(new[] { 0.05f, 0.1f, 0.06f, 0.09f }, new[] { o.x, o.y, o.z, o.w }, new FloatEq());
        Assert.Equal(0.225f, r.sharedMaterial.GetVector("_WaveScale4").w, 5);
        EngineLoop.Frame(200f);
        o = r.sharedMaterial.GetVector("_WaveOffset");
        Assert.Equal(new[] { 0.05f, 0.1f }, new[] { o.x, o.y }, new FloatEq());
    }

    [Theory]
    [InlineData("null")]
    [InlineData("")]
    public void SoldireAudio_LoopsMoveSound_StopsOnNullName(string stop)
    {
        string path = ResourcePaths.AudioPath.SOLDIER_MOVE_AUDIO[1];
        AudioClip clip = new AudioClip();
        EngineLoop.RegisterResource(path, () => clip);
        GameObject go = Go("audio");
        AudioSource src = go.AddComponent<AudioSource>();
        SoldireAudio sa = go.AddComponent<SoldireAudio>();
        sa.Init(EMILITYPE.MT_GONG);
        Assert.Same(clip, sa.cachedClipDic[path]);
        go.SetActive(false);
        sa.PlaySound(path);
        Assert.True(go.activeSelf && src.isPlaying && src.loop);
        Assert.Same(clip, src.clip);
        sa.SetVolume(0.3f);
        Assert.Equal(0.3f, src.volume);
        sa.PlaySound(stop);
        Assert.False(go.activeSelf || src.isPlaying);
        Assert.Null(src.clip);
    }

    [Fact]
    public void UIConstraintPos_PinsChildrenToOrigin()
    {
        GameObject go = Go("root");
        go.transform.position = new Vector3(5, 5, 5);
        GameObject c = Go("c", go);
        c.transform.localPosition = Vector3.one;
        go.AddComponent<UIConstraintPos>();
        EngineLoop.Frame();
        Near(Vector3.zero, c.transform.position);
    }

    [Fact]
    public void Delay_HidesThenShows_SetDelayTimeRestarts()
    {
        GameObject go = Go("fx");
        Delay d = Add<Delay>(go, c => c.delayTime = 0.5f);
        Assert.False(go.activeSelf);
        Frames(6);
        d.SetDelayTime(1f);
        Frames(20);
        Assert.False(go.activeSelf);
        Frames(12);
        Assert.True(go.activeSelf);
        go.SetActive(false);
        go.SetActive(true);
        Assert.False(go.activeSelf);
    }

    class FloatEq : System.Collections.Generic.IEqualityComparer<float>
    {
        public bool Equals(float a, float b)
        {
            return Math.Abs(a - b) < 1e-4f;
        }

        public int GetHashCode(float f)
        {
            return 0;
        }
    }
}
