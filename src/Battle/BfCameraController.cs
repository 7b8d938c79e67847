/*
 * Camera configs live in a static dictionary shared by every controller and stay until replaced.
 * InitConfig must run for an id before UseConfig asks for it; the dictionary indexer throws
 * KeyNotFoundException for an unknown id. UseConfig places the camera at the config's first buzhen
 * start view, with rotInitBuzhen1 read as Euler angles.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Battle
{
    /// <summary>
    /// The battle camera's controller. Camera configs are kept by camera id; UseConfig puts the
    /// camera at the config's first buzhen view.
    /// </summary>
    public class BfCameraController : MonoBehaviour
    {
        public class CameraConfig
        {
            public Vector3 posInitBuzhen1, rotInitBuzhen1, posFinalBuzhen1, rotFinalBuzhen1;
            public Vector3 posInitBuzhen2, rotInitBuzhen2, posFinalBuzhen2, rotFinalBuzhen2;
            public Vector3 rotAngle;
            public float xMaxInWorld, zMaxInWorld, xMaxBuzhen, zMaxBuzhen, durationBuzhen;
            public float camHeight, camFocusHeight, buzhenOffsetPerTroopX, buzhenOffsetPerTroopZ;
            public float idleRot, fovBuzhen, fov;
        }

        static Dictionary<int, CameraConfig> s_configs = new Dictionary<int, CameraConfig>();

        public CameraConfig m_config;

        public static void InitConfig(int camId, CameraConfig config)
        {
            s_configs[camId] = config;
        }

        public void UseConfig(int camId)
        {
            m_config = s_configs[camId];
            transform.position = m_config.posInitBuzhen1;
            transform.rotation = Quaternion.Euler(m_config.rotInitBuzhen1);
            // Needs a Camera on the same object, which Battlefield.Awake adds before this
            // controller.
            GetComponent<Camera>().fieldOfView = m_config.fovBuzhen;
        }
    }
}
