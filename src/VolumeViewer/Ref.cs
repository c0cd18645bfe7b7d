namespace VolumeViewer
{
    //a value that a coroutine hands back to its caller
    public class Ref<T>
    {
        public T val;
    }
}
