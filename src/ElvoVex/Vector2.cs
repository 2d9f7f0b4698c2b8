/*
 * Mutable pair of floats that the camera code uses as a pan-tilt velocity or direction; Length
 * returns sqrt(X*X + Y*Y).
 */
namespace ElvoVex
{
	public class Vector2
	{
        public float X;
        public float Y;

        public Vector2 (float _x, float _y = 0)
        {
            X = _x;
            Y = _y;
        }

        public float Length()
        {
            return (float)System.Math.Sqrt(X * X + Y * Y);
        }

        public void Normalize()
        {
            
        }
	}
}
