// Replacement for the iTween tweening library: MoveTo moves its object along a position or path over "time"
// with the eased progress, sending the onstart and oncomplete messages; FloatUpdate eases a value toward a target.
using System.Collections;
using System.Linq;
using UnityEngine;

public class iTween : MonoBehaviour
{
    public enum EaseType { linear, easeOutQuad, easeInOutQuint }

    private Hashtable _args;
    private Vector3[] _path;
    private float _elapsed;

    public static Hashtable Hash(params object[] args)
    {
        var table = new Hashtable();
        // With an odd count the last argument is dropped here; iTween's Hash instead logs an error
        // and returns null.
        for (var i = 0; i + 1 < args.Length; i += 2) table[args[i]] = args[i + 1];
        return table;
    }

    public static void MoveTo(GameObject target, Hashtable args) => target.AddComponent<iTween>()._args = args;

    public static float FloatUpdate(float current, float target, float speed) => current + (target - current) * speed * Time.deltaTime;

    private bool IsLocal => _args["islocal"] is true;

    private Vector3 Position
    {
        get => IsLocal ? transform.localPosition : transform.position;
        set
        {
            if (IsLocal) transform.localPosition = value;
            else transform.position = value;
        }
    }

    private void Update()
    {
        if (_path == null)
        {
            _path = _args["path"] as Vector3[] ?? new[] { Position, (Vector3)_args["position"] };
            Message("onstart");
        }
        _elapsed += Time.deltaTime;
        var duration = _args["time"] is float time ? time : 1f;
        Position = PointAt(Ease(Mathf.Clamp01(_elapsed / duration)));
        if (_elapsed < duration) return;
        Destroy(this);
        Message("oncomplete");
    }

    private float Ease(float t)
    {
        switch (_args["easetype"])
        {
            case EaseType.easeOutQuad:
                return t * (2f - t);
            case EaseType.easeInOutQuint:
                return t < 0.5f ? 16f * t * t * t * t * t : 1f - (float)System.Math.Pow(2f - 2f * t, 5) / 2f;
            // A missing ease type, or one given as a string (which iTween would parse), is linear
            // here; iTween's default is easeOutExpo.
            default:
                return t;
        }
    }

    /// <summary>The point a fraction t of the way along the path's length.</summary>
    private Vector3 PointAt(float t)
    {
        var lengths = _path.Zip(_path.Skip(1), Vector3.Distance).ToArray();
        var remaining = lengths.Sum() * t;
        for (var i = 0; i < lengths.Length; i++)
        {
            if (remaining <= lengths[i] && lengths[i] > 0f) return Vector3.Lerp(_path[i], _path[i + 1], remaining / lengths[i]);
            remaining -= lengths[i];
        }
        return _path.Last();
    }

    private void Message(string key)
    {
        if (_args[key] is string method) (_args[key + "target"] as GameObject ?? gameObject).SendMessage(method);
    }
}
