/*
 * Lets a camera fly freely. While the camera is enabled, each frame reads four input axes. It
 * moves the camera along its own X and Z axes, scaled by speed and frame time. It then turns the
 * camera about the world up axis and its own X axis, scaled by sensistivity. Awake stores the
 * starting local pose and Reset restores it.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.DebugView
{
    /*
     * 平移和旋转摄像头，speed为平移速度，sensistivity为旋转速度
     */
    [RequireComponent(typeof(Camera))]
    [AddComponentMenu("GalsaNia/Debug/Free Camera")]
    public class FreeCameraScript : MonoBehaviour
    {

        Vector3 startPosition;//相机初始化的位置
        Quaternion startOrientation;//相机初始化的方向
        public float speed = 5.0f;//平移速度
        public float sensistivity = 45.0f;//旋转速度

        ///<summary>
        /// 保存相机位置信息
        ///</summary>
        public void Awake()
        {
            // Local values make the saved pose relative to the parent.
            startPosition = transform.localPosition;
            startOrientation = transform.localRotation;
        }
        ///<summary>
        ///恢复初始化时相机的位置
        ///</summary>
        public void Reset()
        {
            transform.localPosition = startPosition;
            transform.localRotation = startOrientation;
        }

        public void Update()
        {
            if (camera.enabled)//是否可触发，enabled== true可触发
            {
                Vector3 moveDir = new Vector3(); //被平移的方向设为（0，0，0）
                moveDir.x = Input.GetAxis("Axis 1");//将移动向量的x方向设为Axis 1的输入
                moveDir.z = Input.GetAxis("Axis 2");//将移动向量的Z方向设为Axis 2的输入
                // For example, full axis input with speed 5 and a 0.02 s frame moves 0.1 units.
                moveDir *= (Time.deltaTime * speed);//平移距离为输入大小乘以每帧时间和平移速度
                transform.Translate(moveDir, Space.Self); //平移方向，相对于自身坐标系
                // Yawing about world Y while pitching about the local X axis keeps the camera from
                // building up roll. At 45 degrees per second, full input and a 0.02 s frame give
                // 0.9 degrees.
                transform.Rotate(new Vector3(0, 1, 0), Input.GetAxis("Axis 4") * Time.deltaTime * sensistivity, Space.World);//相机绕世界坐标系的Y轴旋转
                transform.Rotate(new Vector3(-1, 0, 0), Input.GetAxis("Axis 5") * Time.deltaTime * sensistivity, Space.Self);//相机绕着自身坐标系的X轴旋转
            }
        }
    }
}
