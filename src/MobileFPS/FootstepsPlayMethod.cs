namespace MobileFPS
{
    // How FootstepsPlayer picks the next footstep clip.
    public enum FootstepsPlayMethod
    {
        Random,
        RandomExcludeLast,
        Sequential
    }
}
