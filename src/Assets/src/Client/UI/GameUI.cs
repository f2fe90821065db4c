namespace Client
{
    public interface IOptionsUpdateListener
    {
        void OnOptionsUpdate();
    }
}
