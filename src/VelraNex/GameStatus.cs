/*
 * Pairs a running status with a DispatcherTimer in a mutable value type with public fields.
 */
using System.Windows.Controls;
using System.Windows.Threading;

namespace VelraNex
{
    public struct GameStatus
    {
        public GameStatus(RUNNING_STATUS status , DispatcherTimer timer)
        {
            _status = status;
            _timer = timer;
        }

        public RUNNING_STATUS _status;
        public DispatcherTimer _timer;
    }
}
