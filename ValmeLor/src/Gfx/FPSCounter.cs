/*
 * Counts the frames reported through addFrame. Once more than 1000 units of time passed to
 * updateTimer have accumulated, that count becomes the rate returned by getFPS and counting
 * restarts.
 */
namespace ValmeLor.Gfx
{
    public class FPSCounter
    {
        private float m_ElapsedTime = 0.0f;
        private int m_FrameRate = 0;
        private int m_TotalFrames = 0;


        public void updateTimer(float elapsedTime)
        {
            m_ElapsedTime += elapsedTime;

            if (m_ElapsedTime > 1000.0f)
            {
                m_FrameRate = m_TotalFrames;
                m_TotalFrames = 0;
                m_ElapsedTime = 0;
            }
        }

        public void addFrame()
        {
            m_TotalFrames++;
        }

        public int getFPS()
        {
            return m_FrameRate;
        }
    }
}
