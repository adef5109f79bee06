using System.Collections.Generic;

namespace Car_Engine
{
    /// <summary>
    /// The cars on sale: car n is Content/Car{n}.car and costs Prizes[n]; car 0 is open from the start.
    /// </summary>
    public class Cars
    {
        public List<int> Prizes = new List<int> { 0, 3000 };
    }
}
