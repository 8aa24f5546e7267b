/*
 * Defines camera pose values: MovePosition holds a position, rotation and field of view and blends
 * two poses with Lerp, while MoveInfo pairs a time with a position.
 */
using UnityEngine;

public class MoveInfo
{
    public float time;
    public Vector3 pos;
}

public class MovePosition
{
    public Vector3 pos;
    public Quaternion rot;
    public float fov;
     
    public MovePosition()
    {
        pos = Vector3.zero;
        rot = Quaternion.identity;
        fov = 50.0f;
    }
     
    public MovePosition(Vector3 _pos, Quaternion _rot, float _fov)
    {
        pos = _pos;
        rot = _rot;
        fov = _fov;
    }

    public MovePosition(Vector3 _pos, Vector3 _euler, float _fov)
    {
        pos = _pos;
        rot = Quaternion.Euler(_euler);
        fov = _fov;
    }
     
    public MovePosition(MovePosition _pos)
    {
        pos = _pos.pos;
        rot = _pos.rot;
        fov = _pos.fov;
    }
     
    public MovePosition(CameraTarget _target)
    {
        pos = _target.transform.position;
        rot = _target.transform.rotation;
        fov = _target.fov;
    }
     
    public static MovePosition Lerp(MovePosition _from, MovePosition _to, float _progress)
    {
        // Unity clamps each Lerp's progress to 0..1; a progress of 0.5 between fov 40 and 60 gives
        // 50.
        return new MovePosition(Vector3.Lerp(_from.pos, _to.pos, _progress), Quaternion.Lerp(_from.rot, _to.rot, _progress), Mathf.Lerp(_from.fov, _to.fov, _progress));
    }
}

public class OrbitData
{
}
