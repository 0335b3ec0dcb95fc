/*
 * A serializable curve parameter that turns a time into a value. Time is divided by TimeLen,
 * folded back into 0 to 1 by the wrap mode once it passes 1, sampled from Curve01 and scaled by
 * MaxValue.
 */
using UnityEngine;
using System;

namespace Xft
{
    [System.Serializable]
    public class XCurveParam
    {
        [SerializeField]
        public WRAP_TYPE WrapType = WRAP_TYPE.NONE;
        [SerializeField]
        public float MaxValue = 1;
        [SerializeField]
        public float TimeLen = 1;
        [SerializeField]
        public AnimationCurve Curve01 = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));

        public float Evaluate(float time)
        {
            float p = time / TimeLen;
            // Past the end, NONE clamps to 1 and LOOP keeps the fractional part. Any other mode
            // ping-pongs: p = 1.3 has an even ceiling of 2 and gives 0.7, while p = 2.3 has an odd
            // ceiling of 3 and gives 0.3.
            if (p > 1)
            {
                if (WrapType == WRAP_TYPE.NONE)
                {
                    p = 1;
                }
                else if (WrapType == WRAP_TYPE.LOOP)
                {
                    int loop = Mathf.FloorToInt(p);
                    p = p - loop;
                }
                else
                {
                    int c = Mathf.CeilToInt(p);
                    int f = Mathf.FloorToInt(p);
                    if (c % 2 == 0)
                    {
                        p = c - p;
                    }
                    else
                    {
                        p = p - f;
                    }
                }
            }
            return Curve01.Evaluate(p) * MaxValue;
        }
    }
}
