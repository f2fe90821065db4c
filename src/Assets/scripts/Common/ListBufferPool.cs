using System.Collections.Generic;

namespace Common
{
    public static class ListBufferPool
    {
        /// <summary>
        /// Each element type gets its own free stack through this generic static class.
        /// </summary>
        private static class Buffers<T>
        {
            public static readonly Stack<List<T>> free = new Stack<List<T>>();
        }

        public static List<T> GetBuffer<T>( int capacity )
        {
            var free = Buffers<T>.free;
            if ( free.Count == 0 )
            {
                return new List<T>( capacity );
            }

            var list = free.Pop();
            if ( list.Capacity < capacity )
            {
                // Capacity only grows here; a pooled list never shrinks.
                list.Capacity = capacity;
            }

            return list;
        }

        public static void ReturnBuffer<T>( List<T> list )
        {
            if ( list == null )
            {
                return;
            }

            // Cleared on return so GetBuffer always hands out empty lists.
            list.Clear();
            Buffers<T>.free.Push( list );
        }

        public static void PreAllocate<T>( int capacity )
        {
            Buffers<T>.free.Push( new List<T>( capacity ) );
        }
    }
}
