/*
 * Pairs a success flag with rows of string columns; the parameterless constructor starts at false
 * with an empty, non-null row list.
 */
using System.Collections.Generic;

namespace CyneTra
{
    public class OzResultSet
    {
        public bool Result;
        public List<List<string>> ResultSet;

        public OzResultSet()
        {
            Result = false;
            ResultSet = new List<List<string>>();
        }
        public OzResultSet(bool result,List<List<string>> resultSet)
        {
            Result = result;
            ResultSet = resultSet;
        }
    }
}
