// Stand-in for a robot arm's motion (part of the robot arm stand-in, stubs/RobotArm): the joint pose the
// controller reports and its queue of joint moves. There are no dynamics: a queued move puts the reported pose
// at its target at once, and the move lasts one fixed step more (the arm settling there) before the next one
// starts; a servo target is taken at once. A pose outside the arm's joint limits is refused before it is queued.
namespace RobotArm;

public sealed class ArmMotion
{
    /// <summary>How long one queued move lasts, at its target, before the next one starts.</summary>
    public static readonly TimeSpan Step = TimeSpan.FromMilliseconds(200);

    private readonly object _gate = new();
    private readonly Queue<double[]> _queue = new();
    private readonly double[][] _limitsDeg;
    private double[] _joints;
    private bool _running;

    public ArmMotion(double[][] limitsDeg, double[] startJoints)
    {
        _limitsDeg = limitsDeg;
        _joints = (double[])startJoints.Clone();
    }

    /// <summary>The pose the controller reports (degrees).</summary>
    public double[] Joints
    {
        get { lock (_gate) return (double[])_joints.Clone(); }
    }

    /// <summary>True while moves are queued or one is under way.</summary>
    public bool Moving
    {
        get { lock (_gate) return _queue.Count > 0; }
    }

    /// <summary>Index (0-based) of the first joint outside its limits, or -1 when the pose is within them.</summary>
    public int JointOutOfLimits(double[] joints)
    {
        for (int i = 0; i < _limitsDeg.Length; i++)
        {
            if (joints[i] < _limitsDeg[i][0] || joints[i] > _limitsDeg[i][1])
                return i;
        }
        return -1;
    }

    /// <summary>Queues a joint move; it starts when the moves before it have finished.</summary>
    public void Enqueue(double[] target)
    {
        lock (_gate)
        {
            _queue.Enqueue((double[])target.Clone());
            if (_running)
                return;
            _running = true;
        }
        _ = Task.Run(RunAsync);
    }

    /// <summary>Servo target: the pose is taken at once.</summary>
    public void Servo(double[] target)
    {
        lock (_gate)
            _joints = (double[])target.Clone();
    }

    /// <summary>Stops: the queued moves are dropped and the arm stays where it is.</summary>
    public void Stop()
    {
        lock (_gate)
            _queue.Clear();
    }

    /// <summary>Waits until the queue is empty (all moves done, or stopped).</summary>
    public async Task WhenIdleAsync(CancellationToken token)
    {
        while (Moving)
            await Task.Delay(8, token).ConfigureAwait(false);
    }

    private async Task RunAsync()
    {
        while (true)
        {
            double[] move;
            lock (_gate)
            {
                if (_queue.Count == 0)
                {
                    _running = false;
                    return;
                }
                move = _queue.Peek();
                _joints = (double[])move.Clone();
            }
            await Task.Delay(Step).ConfigureAwait(false);
            lock (_gate)
            {
                // A stop during the step has dropped the move already.
                if (_queue.Count > 0 && ReferenceEquals(_queue.Peek(), move))
                    _queue.Dequeue();
            }
        }
    }
}
