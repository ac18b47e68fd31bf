/*
 * Holds a point count with a type label, both set after construction.
 */
using System;

namespace MivaTec
{
    public class PointsDetails
    {
        public string Type { get; set; }

        public int Points { get; set; }

        public PointsDetails()
        {
        }
    }
}
