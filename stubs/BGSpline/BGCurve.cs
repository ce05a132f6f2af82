// Stand-in for the BansheeGz BGCurve spline package: a curve of bezier points and its arc-length math.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BansheeGz.BGSpline.Curve
{
    public class BGCurvePoint
    {
        public enum ControlTypeEnum { BezierIndependant }

        public Vector3 position;
        public Vector3 control1;
        public Vector3 control2;

        // Controls are absolute positions in the curve's local space.
        public BGCurvePoint(BGCurve curve, Vector3 position, ControlTypeEnum type, Vector3 control1, Vector3 control2)
        {
            this.position = position;
            this.control1 = control1;
            this.control2 = control2;
        }
    }

    public class BGCurve : MonoBehaviour
    {
        private List<BGCurvePoint> m_points;
        private bool m_closed;
        private int m_version;

        public bool Closed
        {
            get { return m_closed; }
            set { m_closed = value; m_version++; }
        }

        public int Version { get { return m_version; } }

        public List<BGCurvePoint> Points
        {
            get { return m_points ?? (m_points = new List<BGCurvePoint>()); }
        }

        public void AddPoint(BGCurvePoint point)
        {
            Points.Add(point);
            m_version++;
        }
    }
}

namespace BansheeGz.BGSpline.Components
{
    using BansheeGz.BGSpline.Curve;

    public class BGCcMath : MonoBehaviour
    {
        private const int SAMPLES = 32;

        private BGCurve m_curve;
        private Vector3[] m_ctrl; // 4 world-space controls per segment
        private float[] m_cumulative; // arc length at each sample
        private int m_builtVersion = -1;
        private Vector3 m_builtPosition;
        private Vector3 m_builtScale;

        public float GetDistance()
        {
            Build();
            return m_cumulative[m_cumulative.Length - 1];
        }

        public Vector3 CalcPositionByDistance(float distance)
        {
            Build();
            if (m_ctrl.Length == 0)
            {
                return SinglePoint();
            }
            float total = m_cumulative[m_cumulative.Length - 1];
            if (m_curve.Closed && total > 0f)
            {
                distance %= total;
                if (distance < 0f)
                {
                    distance += total;
                }
            }
            distance = Math.Clamp(distance, 0f, total);
            int lo = 0;
            int hi = m_cumulative.Length - 1;
            while (hi - lo > 1)
            {
                int mid = (lo + hi) / 2;
                if (m_cumulative[mid] <= distance)
                {
                    lo = mid;
                }
                else
                {
                    hi = mid;
                }
            }
            float span = m_cumulative[hi] - m_cumulative[lo];
            return Evaluate(lo + (span > 0f ? (distance - m_cumulative[lo]) / span : 0f));
        }

        public Vector3 CalcPositionByClosestPoint(Vector3 position, out float distance)
        {
            Build();
            distance = 0f;
            if (m_ctrl.Length == 0)
            {
                return SinglePoint();
            }
            int last = m_cumulative.Length - 1;
            float best = 0f;
            float bestDist = float.MaxValue;
            for (int i = 0; i <= last; i++)
            {
                float d = SqrDist(Evaluate(i), position);
                if (d < bestDist)
                {
                    bestDist = d;
                    best = i;
                }
            }
            for (float step = 0.5f; step > 0.001f; step *= 0.5f)
            {
                foreach (float u in new float[] { best - step, best + step })
                {
                    float d = (u < 0f || u > last) ? float.MaxValue : SqrDist(Evaluate(u), position);
                    if (d < bestDist)
                    {
                        bestDist = d;
                        best = u;
                    }
                }
            }
            int k = Math.Min((int)best, last - 1);
            distance = m_cumulative[k] + (best - k) * (m_cumulative[k + 1] - m_cumulative[k]);
            return Evaluate(best);
        }

        // u is a sample index: segment u / SAMPLES, bezier parameter (u % SAMPLES) / SAMPLES.
        private Vector3 Evaluate(float u)
        {
            int segment = Math.Min((int)(u / SAMPLES), m_ctrl.Length / 4 - 1);
            float t = Math.Clamp(u / SAMPLES - segment, 0f, 1f);
            float s = 1f - t;
            float a = s * s * s, b = 3f * s * s * t, c = 3f * s * t * t, d = t * t * t;
            Vector3 p0 = m_ctrl[segment * 4], p1 = m_ctrl[segment * 4 + 1], p2 = m_ctrl[segment * 4 + 2], p3 = m_ctrl[segment * 4 + 3];
            return new Vector3(a * p0.x + b * p1.x + c * p2.x + d * p3.x,
                a * p0.y + b * p1.y + c * p2.y + d * p3.y,
                a * p0.z + b * p1.z + c * p2.z + d * p3.z);
        }

        private Vector3 SinglePoint()
        {
            List<BGCurvePoint> points = m_curve.Points;
            return points.Count > 0 ? ToWorld(points[0].position) : transform.position;
        }

        /// <summary>
        /// Applies only the curve's position and lossy scale, not its rotation, so a rotated curve
        /// gets world points other than in the BGCurve package, whose points follow the full
        /// transform.
        /// </summary>
        private Vector3 ToWorld(Vector3 local)
        {
            Vector3 p = m_curve.transform.position;
            Vector3 s = m_curve.transform.lossyScale;
            return new Vector3(p.x + s.x * local.x, p.y + s.y * local.y, p.z + s.z * local.z);
        }

        private static float SqrDist(Vector3 a, Vector3 b)
        {
            float x = a.x - b.x, y = a.y - b.y, z = a.z - b.z;
            return x * x + y * y + z * z;
        }

        private void Build()
        {
            if (m_curve == null)
            {
                m_curve = GetComponent<BGCurve>();
            }
            Vector3 position = m_curve.transform.position;
            Vector3 scale = m_curve.transform.lossyScale;
            if (m_ctrl != null && m_builtVersion == m_curve.Version && SqrDist(position, m_builtPosition) == 0f && SqrDist(scale, m_builtScale) == 0f)
            {
                return;
            }
            m_builtVersion = m_curve.Version;
            m_builtPosition = position;
            m_builtScale = scale;

            List<BGCurvePoint> points = m_curve.Points;
            int segments = points.Count < 2 ? 0 : (m_curve.Closed ? points.Count : points.Count - 1);
            m_ctrl = new Vector3[segments * 4];
            for (int i = 0; i < segments; i++)
            {
                BGCurvePoint from = points[i];
                BGCurvePoint to = points[(i + 1) % points.Count];
                m_ctrl[i * 4] = ToWorld(from.position);
                m_ctrl[i * 4 + 1] = ToWorld(from.control2);
                m_ctrl[i * 4 + 2] = ToWorld(to.control1);
                m_ctrl[i * 4 + 3] = ToWorld(to.position);
            }
            m_cumulative = new float[segments * SAMPLES + 1];
            for (int i = 1; i < m_cumulative.Length; i++)
            {
                m_cumulative[i] = m_cumulative[i - 1] + (float)Math.Sqrt(SqrDist(Evaluate(i - 1), Evaluate(i)));
            }
        }
    }
}
