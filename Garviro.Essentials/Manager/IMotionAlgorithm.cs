/*
 * Contract for algorithms that take in Coordinate samples one at a time.
 */
using Garviro.Essentials.Models;

namespace Garviro.Essentials.Manager
{
    public interface IMotionAlgorithm
    {
        void ProcessCoordinates(Coordinate coordinate);
    }
}
