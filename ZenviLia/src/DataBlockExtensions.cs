/*
 * Extension methods that run element-wise, per-trace, per-frame and comparison operations over a
 * DataBlock's flat Data array. That array is treated as a Dims[0] x Dims[1] x Dims[2] grid with
 * flat index i0*Dims[1]*Dims[2] + i1*Dims[2] + i2. The ApplyAlongAxis overloads all lead to the
 * Action<T[], int, int> version, which gathers each trace along the chosen axis into a per-thread
 * buffer, calls the delegate and scatters the buffer back. AnalyzeAlongAxis and AggregateAlongAxis
 * repeat the same gather without the write-back. The Apply methods, CopyTo and SumFrames write
 * into existing blocks, while IsGreater, IsSmaller and the Aggregate methods return new arrays or
 * blocks. Trace work runs in Parallel.For, so delegates may be called from several threads at
 * once.
 */
using System;
using System.Collections.Generic;
using Branelor.DataStream;
using System.Threading;
using System.Threading.Tasks;

namespace ZenviLia
{
    public static class DataBlockExtensions
    {
        /// <summary>
        /// Applies a function element-wise to a data block.
        /// </summary>
        /// <param name="sourceData"></param>
        /// <param name="function"></param>
        /// <param name="progress"></param>
        public static void ApplyToAll<T>(this DataBlock<T> sourceData, Func<T, T> function, IProgress<int> progress = null)
        {
            // Wraps the one-argument function in an index-taking lambda that ignores the index, so
            // both overloads share one loop and its progress reporting.
            sourceData.ApplyToAll((x, i) => function(x), progress);
        }

        /// <summary>
        /// Applies a function element-wise to a data block
        /// with index argument.
        /// </summary>
        /// <param name="sourceData"></param>
        /// <param name="function"></param>
        /// <param name="progress"></param>
        public static void ApplyToAll<T>(this DataBlock<T> sourceData, Func<T, int, T> function, IProgress<int> progress = null)
        {
            // i is the flat position in Data, not a grid coordinate, and this loop runs
            // sequentially, unlike the ApplyAlongAxis methods.
            for (var i = 0; i < sourceData.Data.Length; i++)
            {
                sourceData.Data[i] = function(sourceData.Data[i], i);
                // The 100L widening keeps 100 * i from overflowing int on blocks above about 21
                // million elements; reports stay below 100, e.g. length 4 reports 0, 25, 50 and 75
                // and never 100.
                if (progress != null)
                    progress.Report((int)(100L * i / sourceData.Data.Length));
            }
        }

        /// <summary>
        /// Copies the data of the source block into the target block.
        /// </summary>
        /// <param name="sourceBlock"></param>
        /// <param name="targetBlock"></param>
        public static void CopyTo(this DataBlock<double> sourceBlock, DataBlock<double> targetBlock)
        {
            // Only the three dims are compared; on a mismatch nothing in the target is touched
            // before the exception is thrown.
            if (sourceBlock.HasSameDimAs(targetBlock))
            {
                // The target's Meta is replaced with a new DataBlockMeta built from the target's
                // own current Meta, not from the source's, before the data is copied.
                targetBlock.Meta = new DataBlockMeta(targetBlock.Meta);
                // The element count is the source length, so this relies on equal Dims meaning
                // equal Data lengths.
                Array.Copy(sourceBlock.Data, targetBlock.Data, sourceBlock.Data.Length);
            }
            else
                throw new ArgumentException("Can not perform direct copy because dimensions do not match", nameof(targetBlock));
        }

        /// <summary>
        /// Indicates whether sourceBlock and targetBlock have the same dimensions.
        /// </summary>
        /// <param name="sourceBlock"></param>
        /// <param name="targetBlock"></param>
        /// <returns></returns>
        public static bool HasSameDimAs(this DataBlock<double> sourceBlock, DataBlock<double> targetBlock)
        {
            // Compares Dims[0] to Dims[2] only; Meta and the contents of Data are not looked at.
            return sourceBlock.Dims[0] == targetBlock.Dims[0] && sourceBlock.Dims[1] == targetBlock.Dims[1] && sourceBlock.Dims[2] == targetBlock.Dims[2];
        }

        /// <summary>
        /// The function may return a new array, whose contents are written from position 0 into the
        /// gathered trace; a shorter result leaves the trace's tail unchanged, and a longer one
        /// makes CopyTo throw.
        /// </summary>
        public static void ApplyAlongAxis<T>(this DataBlock<T> sourceData, Func<T[], T[]> function, int axis, IProgress<int> progress = null)
        {
            // A one-argument lambda here binds to the Action<T[]> overload, which forwards to the
            // three-argument worker that writes the trace back into the block.
            sourceData.ApplyAlongAxis((x) => {
                function(x).CopyTo(x, 0);
            }, axis, progress);
        }

        /// <summary>
        /// Same as the overload above, but the function also receives the two trace coordinates in
        /// the order the worker passes them for the chosen axis.
        /// </summary>
        public static void ApplyAlongAxis<T>(this DataBlock<T> sourceData, Func<T[], int, int, T[]> function, int axis, IProgress<int> progress = null)
        {
            sourceData.ApplyAlongAxis((x, y, z) => {
                function(x, y, z).CopyTo(x, 0);
                }, axis, progress);
        }

        public static void ApplyAlongAxis<T>(this DataBlock<T> sourceData, Action<T[]> action, int axis, IProgress<int> progress = null)
        {
            // Ignores the coordinates so that a plain in-place action can use the shared gather
            // and write-back worker.
            sourceData.ApplyAlongAxis((x,y,z) => { action(x); }, axis, progress);
        }



        /// <summary>
        /// Applies an action to every trace along the given axis and writes the changed traces back.
        /// </summary>
        /// <param name="sourceData"></param>
        /// <param name="action"></param>
        /// <param name="axis"></param>
        /// <param name="progress"></param>
        public static void ApplyAlongAxis<T>(this DataBlock<T> sourceData, Action<T[], int, int> action, int axis, IProgress<int> progress = null)
        {
            // Counts finished outer iterations across threads and is only updated through
            // Interlocked.Increment.
            var progress_total = 0;
            var dim0 = sourceData.Dims[0];
            var dim1 = sourceData.Dims[1];
            var dim2 = sourceData.Dims[2];
            // Stride between consecutive elements along axis 0, which is the size of one frame.
            var dim1dim2 = dim1 * dim2;
            // Any axis other than 0, 1 or 2 falls through to default and leaves the block
            // unchanged without an error.
            switch (axis)
            {
                case 0:
                    // Axis 0 runs in parallel over i1. The localInit delegate gives each worker
                    // thread one buffer of length dim0, which it reuses for every trace it
                    // handles, and the empty localFinally discards it. Distinct i1 values touch
                    // disjoint elements, so threads never write the same cell.
                    Parallel.For(0, dim1,
                        () => { return new T[dim0]; },
                        (i1, loop, tempSourceData) =>
                        {
                            // i is the flat index of element (0, i1, i2), starting at i2 = 0 and
                            // advancing by 1 per i2.
                            var i = i1 * dim2;
                            for (var i2 = 0; i2 < dim2; i2++)
                            {
                                var ij = i;
                                // Gathers by stepping one frame at a time; for dims [2,3,4], i1 =
                                // 1 and i2 = 2 read flat indices 6 and 18.
                                for (var i0 = 0; i0 < dim0; i0++)
                                {
                                    tempSourceData[i0] = sourceData.Data[ij];
                                    ij += dim1dim2;
                                }
                                // The action receives (i1, i2) and edits the buffer in place;
                                // because the buffer is reused, a reference kept after the call
                                // will see later traces' values.
                                action(tempSourceData, i1, i2);
                                // Resets to the trace start so that the scatter writes to the same
                                // positions that were read.
                                ij = i;
                                for (var i0 = 0; i0 < dim0; i0++)
                                {
                                    sourceData.Data[ij] = tempSourceData[i0];
                                    ij += dim1dim2;
                                }
                                i += 1;
                            }

                            // Progress is reported once per i1 slice and may arrive out of order
                            // from different threads.
                            if (progress != null)
                            {
                                Interlocked.Increment(ref progress_total);
                                progress.Report(100 * progress_total / dim1);
                            }

                            // Returning the buffer hands it to this thread's next iteration as
                            // tempSourceData.
                            return tempSourceData;
                        },
                        (x) => { return; });
                    break;
                case 1:
                    // Axis 1 runs in parallel over i2 with a buffer of length dim1; each trace
                    // runs down the i1 direction of one frame at a fixed i2.
                    Parallel.For(0, dim2,
                        () => { return new T[dim1]; },
                        (i2, loop, tempSourceData) =>
                        {
                            // i is the flat index of (i0, 0, i2); it starts at i0 = 0 and advances
                            // one frame per i0.
                            var i = i2;
                            for (var i0 = 0; i0 < dim0; i0++)
                            {
                                var ij = i;
                                // A step of dim2 moves one i1 further; for dims [2,3,4], i0 = 1
                                // and i2 = 3 read flat indices 15, 19 and 23.
                                for (var i1 = 0; i1 < dim1; i1++)
                                {
                                    tempSourceData[i1] = sourceData.Data[ij];
                                    ij += dim2;
                                }
                                // The coordinates passed are (i0, i2).
                                action(tempSourceData, i0, i2);
                                ij = i;
                                for (var i1 = 0; i1 < dim1; i1++)
                                {
                                    sourceData.Data[ij] = tempSourceData[i1];
                                    ij += dim2;
                                }
                                i += dim1dim2;
                            }

                            if (progress != null)
                            {
                                Interlocked.Increment(ref progress_total);
                                progress.Report(100 * progress_total / dim2);
                            }

                            return tempSourceData;
                        },
                        (x) => { return; });
                    break;
                case 2:
                    // Axis 2 runs in parallel over i1; the trace along the last axis is
                    // contiguous, so a block copy replaces the element loop.
                    Parallel.For(0, dim1,
                        () => { return new T[dim2]; },
                        (i1, loop, tempSourceData) =>
                        {
                            var i = i1 * dim2;
                            for (var i0 = 0; i0 < dim0; i0++)
                            {
                                // Copies dim2 elements starting at (i0, i1, 0); for dims [2,3,4],
                                // i1 = 2 and i0 = 1 cover flat indices 20 to 23.
                                Array.Copy(sourceData.Data, i, tempSourceData, 0, tempSourceData.Length);
                                // Coordinates are passed as (i1, i0), the reverse of the order
                                // AggregateAlongAxis uses for this axis.
                                action(tempSourceData, i1, i0);
                                // Writes the buffer back to the same contiguous run it was read
                                // from.
                                Array.Copy(tempSourceData, 0, sourceData.Data, i, tempSourceData.Length);
                                i += dim1dim2;
                            }

                            if (progress != null)
                            {
                                Interlocked.Increment(ref progress_total);
                                progress.Report(100 * progress_total / dim1);
                            }

                            return tempSourceData;
                        },
                        (x) => { return; });
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Applies a function to every frame of a data block.
        /// </summary>
        /// <param name="sourceData"></param>
        /// <param name="function"></param>
        /// <param name="progress"></param>
        public static void ApplyToFrames<T>(this DataBlock<T> sourceData, Func<T[,], T[,]> function, IProgress<int> progress = null)
        {
            // Buffer.BlockCopy works in bytes on primitive arrays, so the element size is needed
            // to turn element offsets into byte offsets; only double (8 bytes) and bool (1 byte)
            // are accepted.
            int typeSize;
            if (typeof(T) == typeof(double))
                typeSize = sizeof(double);
            else if (typeof(T) == typeof(bool))
                typeSize = sizeof(bool);
            else
                throw new NotImplementedException("Only double and boolean arrays supported at this point");

            var frameCount = sourceData.Dims[0];
            var dim1 = sourceData.Dims[1];
            var dim2 = sourceData.Dims[2];
            for (var i0 = 0; i0 < frameCount; i0++)
            {
                // Each i0 gets a fresh frame, so the function may keep or return it; a T[dim1,
                // dim2] array is row-major and matches the block's layout of one frame.
                var frame = new T[dim1, dim2];
                // Byte offset of frame i0; for a double block with dims [3,2,5], frame 1 starts at
                // element 10, which is byte 80, and 80 bytes are copied.
                Buffer.BlockCopy(sourceData.Data, dim1 * dim2 * i0 * typeSize, frame, 0, frame.Length * typeSize);
                var resultFrame = function(frame);
                // The returned frame's own length sets how many bytes go back, so it replaces
                // exactly frame i0 only when it has dim1 * dim2 elements.
                Buffer.BlockCopy(resultFrame, 0, sourceData.Data, dim1 * dim2 * i0 * typeSize, resultFrame.Length * typeSize);
                // Frames are processed sequentially, and the last report is below 100.
                if (progress != null)
                    progress.Report(100 * i0 / frameCount);
            }
        }

        /// <summary>
        /// Read-only counterpart of the Action&lt;T[], int, int&gt; ApplyAlongAxis, with the same
        /// gathering, threading, coordinates and progress for each axis. The buffer is never
        /// written back, so changes the action makes to it do not reach the block.
        /// </summary>
        public static void AnalyzeAlongAxis<T>(this DataBlock<T> sourceData, Action<T[], int, int> action, int axis, IProgress<int> progress = null)
        {
            var progress_total = 0;
            var dim0 = sourceData.Dims[0];
            var dim1 = sourceData.Dims[1];
            var dim2 = sourceData.Dims[2];
            var dim1dim2 = dim1 * dim2;
            // An unknown axis again does nothing.
            switch (axis)
            {
                case 0:
                    Parallel.For(0, dim1,
                        () => { return new T[dim0]; },
                        (i1, loop, tempSourceData) =>
                        {
                            var i = i1 * dim2;
                            for (var i2 = 0; i2 < dim2; i2++)
                            {
                                var ij = i;
                                for (var i0 = 0; i0 < dim0; i0++)
                                {
                                    tempSourceData[i0] = sourceData.Data[ij];
                                    ij += dim1dim2;
                                }
                                // Coordinates are (i1, i2), as in ApplyAlongAxis.
                                action(tempSourceData, i1, i2);
                                i += 1;
                            }

                            if (progress != null)
                            {
                                Interlocked.Increment(ref progress_total);
                                progress.Report(100 * progress_total / dim1);
                            }

                            return tempSourceData;
                        },
                        (x) => { return; });
                    break;
                case 1:
                    Parallel.For(0, dim2,
                        () => { return new T[dim1]; },
                        (i2, loop, tempSourceData) =>
                        {
                            var i = i2;
                            for (var i0 = 0; i0 < dim0; i0++)
                            {
                                var ij = i;
                                for (var i1 = 0; i1 < dim1; i1++)
                                {
                                    tempSourceData[i1] = sourceData.Data[ij];
                                    ij += dim2;
                                }
                                // Coordinates are (i0, i2), as in ApplyAlongAxis.
                                action(tempSourceData, i0, i2);
                                i += dim1dim2;
                            }

                            if (progress != null)
                            {
                                Interlocked.Increment(ref progress_total);
                                progress.Report(100 * progress_total / dim2);
                            }

                            return tempSourceData;
                        },
                        (x) => { return; });
                    break;
                case 2:
                    Parallel.For(0, dim1,
                        () => { return new T[dim2]; },
                        (i1, loop, tempSourceData) =>
                        {
                            var i = i1 * dim2;
                            for (var i0 = 0; i0 < dim0; i0++)
                            {
                                Array.Copy(sourceData.Data, i, tempSourceData, 0, tempSourceData.Length);
                                // Coordinates are (i1, i0), matching ApplyAlongAxis for axis 2.
                                action(tempSourceData, i1, i0);
                                i += dim1dim2;
                            }

                            if (progress != null)
                            {
                                Interlocked.Increment(ref progress_total);
                                progress.Report(100 * progress_total / dim1);
                            }

                            return tempSourceData;
                        },
                        (x) => { return; });
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Reduces each trace along the axis to one TOut, giving a 2-D result over the other two
        /// axes; no progress is reported.
        /// </summary>
        public static TOut[,] AggregateAlongAxis<T,TOut>(this DataBlock<T> sourceData, Func<T[], int, int, TOut> function, int axis)
        {
            var dim0 = sourceData.Dims[0];
            var dim1 = sourceData.Dims[1];
            var dim2 = sourceData.Dims[2];
            var dim1dim2 = dim1 * dim2;
            TOut[,] result;
            // Unknown axes return an empty 0 by 0 array instead of throwing.
            switch (axis)
            {
                case 0:
                    // The result is indexed [i1, i2], and each parallel i1 writes only its own
                    // row, so threads do not share cells.
                    result = new TOut[dim1, dim2];
                    Parallel.For(0, dim1,
                        () => { return new T[dim0]; },
                        (i1, loop, tempSourceData) =>
                        {
                            var i = i1 * dim2;
                            for (var i2 = 0; i2 < dim2; i2++)
                            {
                                var ij = i;
                                for (var i0 = 0; i0 < dim0; i0++)
                                {
                                    tempSourceData[i0] = sourceData.Data[ij];
                                    ij += dim1dim2;
                                }
                                result[i1, i2] = function(tempSourceData, i1, i2);
                                i += 1;
                            }
                            return tempSourceData;
                        },
                        (x) => { return; });

                    break;
                case 1:
                    // The result is indexed [i0, i2], and each parallel i2 owns one column.
                    result = new TOut[dim0, dim2];
                    Parallel.For(0, dim2,
                        () => { return new T[dim1]; },
                        (i2, loop, tempSourceData) =>
                        {
                            var i = i2;
                            for (var i0 = 0; i0 < dim0; i0++)
                            {
                                var ij = i;
                                for (var i1 = 0; i1 < dim1; i1++)
                                {
                                    tempSourceData[i1] = sourceData.Data[ij];
                                    ij += dim2;
                                }
                                result[i0, i2] = function(tempSourceData, i0, i2);
                                i += dim1dim2;
                            }
                            return tempSourceData;
                        },
                        (x) => { return; });
                    break;
                case 2:
                    // The result is indexed [i0, i1], and the function receives (i0, i1) in that
                    // order.
                    result = new TOut[dim0, dim1];
                    Parallel.For(0, dim1,
                        () => { return new T[dim2]; },
                        (i1, loop, tempSourceData) =>
                        {
                            var i = i1 * dim2;
                            for (var i0 = 0; i0 < dim0; i0++)
                            {
                                Array.Copy(sourceData.Data, i, tempSourceData, 0, tempSourceData.Length);
                                result[i0, i1] = function(tempSourceData, i0, i1);
                                i += dim1dim2;
                            }
                            return tempSourceData;
                        },
                        (x) => { return; });
                    break;
                default:
                    result = new TOut[0, 0];
                    break;
            }
            return result;
        }

        /// <summary>
        /// Calls the function sequentially for each index along axis 0, passing sourceData.Get(i)
        /// and that index, and collects the results in order.
        /// </summary>
        public static TOut[] AggregateFromFrames<T,TOut>(this DataBlock<T> sourceData, Func<T[], int, TOut> function)
        {
            var dim0 = sourceData.Dims[0];
            var result = new TOut[dim0];
            for (var i = 0; i < dim0; i++)
                result[i] = function(sourceData.Get(i),i);

            return result;
        }

        /// <summary>
        /// Builds a new bool block with the same Dims and Meta; the comparison is strict, so equal
        /// values and NaN give false.
        /// </summary>
        public static DataBlock<bool> IsGreater(this DataBlock<double> sourceData, double value)
        {
            var resultBlock = new DataBlock<bool>(sourceData.Dims, sourceData.Meta);
            for (var i = 0; i < sourceData.Data.Length; i++)
                resultBlock.Data[i] = sourceData.Data[i] > value;

            return resultBlock;
        }

        /// <summary>
        /// Strict less-than counterpart of IsGreater; equal values and NaN also give false.
        /// </summary>
        public static DataBlock<bool> IsSmaller(this DataBlock<double> sourceData, double value)
        {
            var resultBlock = new DataBlock<bool>(sourceData.Dims, sourceData.Meta);
            for (var i = 0; i < sourceData.Data.Length; i++)
                resultBlock.Data[i] = sourceData.Data[i] < value;

            return resultBlock;
        }

        /// <summary>
        /// Adds length consecutive frames of op2, starting at frame offset2, element-wise into
        /// op1's frames starting at offset1; op1 changes and op2 does not.
        /// </summary>
        public static void SumFrames(this DataBlock<double> op1, int offset1, DataBlock<double> op2, int offset2, int length)
        {
            // Both frame ranges must end within Dims[0]; for example, offset1 = 2 and length = 3
            // need op1.Dims[0] to be at least 5.
            if (op1.Dims[0] < length + offset1 || op2.Dims[0] < length + offset2)
                throw new ArgumentException("Summation region out of DataBlock boundary.");
            // Frames must have equal shape so that flat positions line up one to one.
            if (op1.Dims[1] != op2.Dims[1] || op1.Dims[2] != op2.Dims[2])
                throw new ArgumentException("DataBlock dimension mismatch.");

            // Flat start of frame offset1; with 4 x 5 frames and offset1 = 2, this is 40.
            var startIdx1 = op1.Dims[1] * op1.Dims[2] * offset1;
            var startIdx2 = op2.Dims[1] * op2.Dims[2] * offset2;
            // Once Dims[1] and Dims[2] match, the bound covers length frames' worth of elements;
            // with 4 x 5 frames and length 3, it adds 60 elements.
            for (var i = 0; i < length * op1.Dims[1] * op2.Dims[2]; i++)
                op1.Data[i + startIdx1] = op1.Data[i + startIdx1] + op2.Data[i + startIdx2];
        }

        public static void SumFrames(this DataBlock<double> op1, DataBlock<double> op2, int length)
        {
            // Sums the first length frames of op2 into the first length frames of op1.
            op1.SumFrames(0, op2, 0, length);
        }
    }
}
