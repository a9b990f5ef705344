namespace MobileFPS
{
    // What a monster's AI is doing.
    public enum EnemyState
    {
        None,
        Idle,
        Patrol,
        Chasing,
        Attack,
        Scream
    }
}
