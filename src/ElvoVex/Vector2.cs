namespace ElvoVex
{
	public class Vector2
	{
        public float X;
        public float Y;

        public Vector2 (float _x, float _y = 0)
        {
            
        }

        public int Length()
        {
            return 0;
        }

        public void Normalize()
        {
            
        }
	}
}
