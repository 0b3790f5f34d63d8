/*
 * Evaluates Bezier curves with De Casteljau's method, finding each point by repeated linear
 * interpolation between neighbouring control points at parameter t. Fixed overloads cover two,
 * three and four control points. The list overload recurses, shrinking the list by one per level
 * until a single point is left. The GetBeizerPointList methods sample a curve at evenly spaced t
 * values to build a path.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DaldeZo.VelsaTec.MusicKit
{
    public static class BezierUtils
    {
        /// <summary>
        /// 求出两个点之间某个百分比所在的点，最简单的贝塞尔曲线，也可以理解为线性插值函数
        /// </summary>
        /// <param name="p0"></param>
        /// <param name="p1"></param>
        /// <param name="t"></param>
        /// <returns></returns>
        public static Vector3 BezierPoint(Vector3 p0, Vector3 p1, float t)
        {
            // t = 0 gives p0, t = 1 gives p1 and t = 0.5 the midpoint; t outside 0..1 is not
            // clamped and extrapolates along the line.
            return (1 - t) * p0 + t * p1;
        }
        /// <summary>
        /// 贝塞尔曲线
        /// </summary>
        /// <param name="p0"></param>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <param name="t"></param>
        /// <returns></returns>
        public static Vector3 BezierPoint(Vector3 p0, Vector3 p1, Vector3 p2, float t)
        {
            var p01 = (1 - t) * p0 + t * p1;
            var p12 = (1 - t) * p1 + t * p2;
            // Interpolating the two intermediate points again gives the quadratic curve; for p0 =
            // (0,0,0), p1 = (1,2,0), p2 = (2,0,0) and t = 0.5 the result is (1,1,0).
            return (1 - t) * p01 + t * p12;
        }
        /// <summary>
        /// 贝塞尔曲线
        /// </summary>
        /// <param name="p0"></param>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <param name="p3"></param>
        /// <param name="t"></param>
        /// <returns></returns>
        public static Vector3 BezierPoint(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
        {
            var p01 = (1 - t) * p0 + t * p1;
            var p12 = (1 - t) * p1 + t * p2;
            var p23 = (1 - t) * p2 + t * p3;
            var p012 = (1 - t) * p01 + t * p12;
            var p123 = (1 - t) * p12 + t * p23;
            return (1 - t) * p012 + t * p123;
        }
        /// <summary>
        /// 贝塞尔函数
        /// </summary>
        /// <param name="t">0到1的数</param>
        /// <param name="p">一系列控制点</param>
        /// <returns>返回t相对应的点</returns>
        public static Vector3 BezierPoint(float t, List<Vector3> p)
        {
            // A single point is the base case of the recursion; an empty list has no p[0] and
            // throws.
            if (p.Count < 2)
            {
                return p[0];
            }
            List<Vector3> temp = new List<Vector3>();
            for (int i = 0; i < p.Count - 1; i++)
            {
                Vector3 each = (1 - t) * p[i] + t * p[i + 1];
                temp.Add(each);
            }
            // Each level builds a new list one shorter, so n control points take n - 1 levels and
            // allocate one list per level.
            return BezierPoint(t, temp);
        }
        /// <summary>
        /// 算出节点之间要平滑的度数，三个参数就是
        /// </summary>
        /// <param name="segmentNum">算出来的节点之间的数量</param>
        /// <param name="startPoint"></param>
        /// <param name="controlPoint"></param>
        /// <param name="endPoint"></param>
        /// <returns>收放节点的数量</returns>
        public static Vector3[] GetBeizerPointList(Vector3 startPoint, Vector3 controlPoint, Vector3 endPoint, int segmentNum)
        {
            Vector3[] path = new Vector3[segmentNum];
            // Sampling starts at i = 1, so t runs from 1/segmentNum to 1: the start point is not
            // in the path but the end point is. With segmentNum 4 the t values are 0.25, 0.5, 0.75
            // and 1.
            for (int i = 1; i <= segmentNum; i++)
            {
                float t = i / (float)segmentNum;
                Vector3 pathPoint = BezierPoint(startPoint, controlPoint, endPoint, t);
                path[i - 1] = pathPoint;
            }
            return path;
        }
        /// <summary>
        /// 算出节点之间要平滑的度数，三个参数就是
        /// </summary>
        /// <param name="segmentNum">算出来的节点之间的数量</param>
        /// <param name="p">一系列的点</param>
        /// <returns>收放节点的数量</returns>
        public static Vector3[] GetBeizerPointList(int segmentNum, List<Vector3> p)
        {
            Vector3[] path = new Vector3[segmentNum];
            for (int i = 1; i <= segmentNum; i++)
            {
                Vector3 pathPoint = BezierPoint(i / (float)segmentNum, p);
                path[i - 1] = pathPoint;
            }
            return path;
        }
    }
}
