namespace Mivador
{
    /// <summary>
    /// Reference-counted flag; it reads true while the counter is above zero.
    /// </summary>
    public class Rcbool
    {
        //counter
        public int Counter { get; protected set; }

        //Value
        public bool Value
        {
            get { return Counter > 0; }
            set
            {
                // Setting true adds one and setting false subtracts one, so the counter can drop
                // below zero.
                Counter += value ? 1 : -1;
            }
        }

        //Default Constructor
        public Rcbool() { }

        //Implicit conversion with bool
        public static implicit operator bool(Rcbool obj)
        {
            return obj.Value;
        }

        //reset value
        public void Reset()
        {
            Counter = 0;
        }

        //add counter by 1 and return counter
        public int IncreaseCount()
        {
            return ++Counter;
        }

        //minus counter by 1 and return counter
        public int DecreaseCount()
        {
            return --Counter;
        }
    }
}
