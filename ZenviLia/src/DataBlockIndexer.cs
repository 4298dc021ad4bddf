using System;
using System.Collections.Generic;

namespace ZenviLia
{
    public class DataBlockIndexer
    {

        /// <summary>
        /// Returns an index function of the with dimensions of dims.
        /// Index order is: time, column, row.
        /// </summary>
        /// <param name="dims"></param>
        /// <returns>Index function with nested order: time, col, row.</returns>
        public static Func<int, int, int, int> GetIndexFunc(int[] dims)
        {
            // Row-major flat index. Example: dims {4,3,2}, time 1, col 2, row 1 gives 2*(3*1+2)+1
            // = 11.
            return (time, col, row) => dims[2] * (dims[1] * time + col) + row;
        }

        /// <summary>
        /// Creates an index lookup table.
        /// </summary>
        /// <param name="dims"></param>
        /// <returns>Index lookup table. Loop order: time, col, row.</returns>
        public static int[,,] GetIndexLut(int[] dims)
        {
            // Same formula as GetIndexFunc, computed ahead of time; memory grows with the full
            // product of the dims.
            var lut = new int[dims[0], dims[1], dims[2]];
            for (var i0 = 0; i0 < dims[0]; i0++)
            {
                for (var i1 = 0; i1 < dims[1]; i1++)
                {
                    for (var i2 = 0; i2 < dims[2]; i2++)
                    {
                        lut[i0, i1, i2] = dims[2] * (dims[1] * i0 + i1) + i2;
                    }
                }
            }
            return lut;
        }

        /// <summary>
        /// Returns an index function of the with dimensions of dims.
        /// Loop order can be permuted.
        /// </summary>
        /// <param name="dims"></param>
        /// <returns></returns>
        public static Func<int, int> GetIndexPermFunc(int[] perm, int[] dims)
        {
            var funcs = new List<Func<int, int>>() { null, null, null };
            // Each function recovers one index from the flat index. Example: dims {4,3,2}, i = 11
            // gives 1, 2, 1.
            funcs[0] = (i) => i / (dims[2] * dims[1]);
            funcs[1] = (i) => (i / dims[2]) % dims[1];
            funcs[2] = (i) => (i % (dims[2] * dims[1])) % dims[2];

            // Rebuilds the flat index with the axes in the order given by perm and the sizes of
            // the permuted dims; perm must be a permutation of 0, 1 and 2.
            return (i) => dims[perm[2]] * (dims[perm[1]] * funcs[perm[0]](i) + funcs[perm[1]](i)) + funcs[perm[2]](i);
        }

        /// <summary>
        /// Creates a index lookup table.
        /// Loop order can be permuted.
        /// </summary>
        /// <param name="perm"></param>
        /// <param name="dims"></param>
        /// <returns></returns>
        public static int[] GetIndexPermLut(int[] perm, int[] dims)
        {
            var length = dims[0] * dims[1] * dims[2];
            var lut = new int[length];
            for (var i = 0; i < length; i++)
            {
                var indices = new int[3];
                indices[0] = i / (dims[2] * dims[1]);
                indices[1] = (i / dims[2]) % dims[1];
                // Same as i % dims[2], because dims[2] divides dims[1]*dims[2].
                indices[2] = (i % (dims[2] * dims[1])) % dims[2];

                // Example: dims {4,3,2}, perm {0,2,1}, i = 11 (indices 1,2,1) gives 3*(2*1+1)+2 =
                // 11.
                lut[i] = dims[perm[2]] * (dims[perm[1]] * indices[perm[0]] + indices[perm[1]]) + indices[perm[2]];
            }
            return lut;
        }
    }
}
