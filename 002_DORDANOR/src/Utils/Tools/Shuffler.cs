using System;
using System.Collections.Generic;

namespace DORDANOR.Utils.Tools {
    public static class Shuffler {
        private static readonly Random random = new Random();

        /// <summary>
        /// Fisher-Yates shuffle in place.
        /// </summary>
        public static void Shuffle<T>(IList<T> list) {
            // Random is not thread-safe, so the lock serializes shared use.
            lock (random) {
                for (int i = list.Count - 1; i > 0; i--) {
                    // j runs from 0 to i inclusive, which gives every order an equal chance.
                    int j = random.Next(i + 1);
                    T tmp = list[i];
                    list[i] = list[j];
                    list[j] = tmp;
                }
            }
        }
    }
}
