/*
 * Turns a profile spectrum into a centroided one by finding each local maximum, measuring the peak
 * around it and replacing the whole peak with one mass and one intensity. MaxQuantCentroided walks
 * the points, uses IsLocalMaximum to find each apex and GetSingleMass4MaxQuantCentroided to place
 * it, and the collected results replace spec.masses and spec.intensities in one assignment at the
 * end. The static massMethod and intensityMethod fields are shared by every call and choose the
 * mass estimate and the intensity rule. RemoveZeroPeaks is a separate pass that thins out runs of
 * zero-intensity points.
 */
using System;
using System.Collections.Generic;

namespace Xtract
{
    public class CentroidedMethods
    {

        public enum MASSMETHODTYPE
        {
            GAUSSIAN,
            WEIGHTEDMEAN
        }
        public enum INTENSITYMETHODTYPE
        {
            MAX,
            ADD
        }
        /// <summary>
        /// Shared static setting; left unset it holds GAUSSIAN, the member with value 0.
        /// WEIGHTEDMEAN forces the intensity-weighted mean even when three points are available.
        /// </summary>
        public static MASSMETHODTYPE massMethod;
        /// <summary>
        /// Left unset it holds MAX; ADD sums the window's intensities instead of keeping the
        /// largest.
        /// </summary>
        public static INTENSITYMETHODTYPE intensityMethod;

        

        /// <summary>
        /// remove zero peaks, and keep the right one
        /// </summary>
        /// <param name="spec"></param>
        public static void RemoveZeroPeaks(ref MS spec)
        {
            // Collapses each run of zero intensities to its last point, the one next to a non-zero
            // point; for example 5,0,0,0,7 becomes 5,0,7. The inner while removes at iPeak without
            // advancing, so the next zero slides into place and is tested again.
            for (int iPeak = 0; iPeak + 1 < spec.masses.Count; iPeak++)
            {
                while (iPeak + 1 < spec.masses.Count && Utils.NearlyEquals(spec.intensities[iPeak], 0) && Utils.NearlyEquals(spec.intensities[iPeak + 1], 0))
                {
                    spec.masses.RemoveAt(iPeak);
                    spec.intensities.RemoveAt(iPeak);
                }
            }
        }



        /// <summary>
        /// Checking whether a peak is a local maximum.
        /// </summary>
        /// <param name="index">peak index.</param>
        /// <param name="spec">mass spectrum.</param>
        /// <returns></returns>
        private static bool IsLocalMaximum(int index, MS spec)
        {
            // Rejects indexes below 2 because the shoulder checks below read index-2. The caller
            // starts lIndex at 2 or above.
            if (index < 2)
                return false;
            // A point lower than either neighbour is never a maximum; past this check it is at
            // least equal to both.
            if (spec.intensities[index] < spec.intensities[index - 1] || spec.intensities[index] < spec.intensities[index + 1])
                return false;
            // Strictly higher than both neighbours is a maximum. The two later cases cover a
            // two-point plateau by comparing with the point two away on the tied side, so for
            // 1,3,5,5,2 index 2 passes through index+2 and index 3 through index-2.
            if (spec.intensities[index] > spec.intensities[index - 1] && spec.intensities[index] > spec.intensities[index + 1])
                return true;
            else if (spec.intensities[index] > spec.intensities[index - 1] && spec.intensities[index] > spec.intensities[index + 2])
                return true;
            else if (spec.intensities[index] > spec.intensities[index - 2] && spec.intensities[index] > spec.intensities[index + 1])
                return true;
            else return false;
        }


        private static double GetSingleMass4MaxQuantCentroided(int[] indexes, MS spec)
        {
            // Fewer than three points, or WEIGHTEDMEAN, gives the intensity-weighted mean: masses
            // 100 and 101 with intensities 3 and 1 give (300+101)/4 = 100.25.
            if (indexes.Length < 3 || massMethod == MASSMETHODTYPE.WEIGHTEDMEAN)
            {
                double upper = 0, lowwer = 0;
                foreach (int idx in indexes)
                {
                    upper += spec.intensities[idx] * spec.masses[idx];
                    lowwer += spec.intensities[idx];
                }
                return upper / lowwer;
            }
            else
            {
                // Fits a parabola to ln(intensity) over the three points and returns its vertex,
                // the centre of a Gaussian through them. For masses 99, 100, 101 with intensities
                // 1, 2, 1 the numerator is -400·ln2 and the denominator -2·ln2, giving 0.5·200 =
                // 100.
                return 0.5 * ((Math.Log(spec.intensities[indexes[0]]) - Math.Log(spec.intensities[indexes[1]])) * (spec.masses[indexes[2]] * spec.masses[indexes[2]] - spec.masses[indexes[0]] * spec.masses[indexes[0]])
                    - (Math.Log(spec.intensities[indexes[0]]) - Math.Log(spec.intensities[indexes[2]])) * (spec.masses[indexes[1]] * spec.masses[indexes[1]] - spec.masses[indexes[0]] * spec.masses[indexes[0]])) 
                    / ((Math.Log(spec.intensities[indexes[0]]) - Math.Log(spec.intensities[indexes[1]])) * (spec.masses[indexes[2]] - spec.masses[indexes[0]]) 
                    - (Math.Log(spec.intensities[indexes[0]]) - Math.Log(spec.intensities[indexes[2]])) * (spec.masses[indexes[1]] - spec.masses[indexes[0]])); 
            }
        }

        /// <summary>
        /// progole to centroid.
        /// </summary>
        /// <param name="spec">mass spectrum.</param>
        public static void MaxQuantCentroided(MS spec)
        {
            // Spectra with fewer than six points are left as they are, still in profile form.
            if (spec.masses.Count < 6)
                return;
            List<double> tmp_masses = new List<double>();
            List<double> tmp_intensities = new List<double>();
            // The last five points can never start a peak, since i stops at Count-6.
            for (int i = 0; i + 5 < spec.masses.Count; i++)
            {
                if (Utils.NearlyEquals(spec.intensities[i], 0))
                    continue;
                int sIndex = i;
                // Starting at 2 or above keeps the first candidate out of IsLocalMaximum's
                // index < 2 rejection.
                int lIndex = Math.Max(i, 2);
                // Scans right for the first apex but stops at Count-3 even without one, which
                // keeps IsLocalMaximum's read at index+2 inside the list.
                while (!IsLocalMaximum(lIndex, spec) && lIndex + 3 < spec.masses.Count)
                {
                    lIndex++;
                }
                int eIndex = lIndex;
                // Walks down the right flank while intensities do not rise and the next point is
                // non-zero, so eIndex ends on the last point before a rise or a zero.
                while (eIndex + 1 < spec.masses.Count && (spec.intensities[eIndex] >= spec.intensities[eIndex + 1] && !Utils.NearlyEquals(spec.intensities[eIndex + 1], 0)))
                {
                    eIndex++;
                }
                // If the peak ends next to a zero, the next search starts just past that zero
                // (nextIndex is the zero, then i++); otherwise it starts at eIndex, so a valley
                // point can open the following peak.
                int nextIndex = eIndex + 1 < spec.masses.Count && Utils.NearlyEquals(spec.intensities[eIndex + 1], 0) ? eIndex + 1 : eIndex - 1;

                // Spans of three points or fewer, and peaks whose last point is zero, produce no
                // centroid.
                if (eIndex - sIndex > 2 && !Utils.NearlyEquals(spec.intensities[eIndex], 0))
                {
                    // Narrows the window around the apex: an apex at the right edge keeps it and
                    // the point before, an apex at the left edge keeps it and the point after, and
                    // otherwise one point is trimmed from each side.
                    if (eIndex == lIndex)
                    {
                        sIndex = lIndex - 1;
                    }
                    else if (sIndex == lIndex)
                    {
                        eIndex = lIndex + 1;
                    }
                    else
                    {
                        sIndex++;
                        eIndex--;
                    }
                    double tmp_i = 0;
                    for (int j = sIndex; j <= eIndex; j++)
                    {
                        if (intensityMethod == INTENSITYMETHODTYPE.ADD)
                            tmp_i += spec.intensities[j];
                        else tmp_i = Math.Max(spec.intensities[j], tmp_i);
                    }
                    double tmp_m = 0;

                    // Chooses the mass points from where the apex sits in the narrowed window: two
                    // points when it is at either edge, else the apex with both neighbours.
                    if (sIndex == lIndex)
                    {
                        tmp_m = GetSingleMass4MaxQuantCentroided(new int[] { lIndex, lIndex + 1 }, spec);
                    }
                    else if (eIndex == lIndex)
                    {
                        tmp_m = GetSingleMass4MaxQuantCentroided(new int[] { lIndex - 1, lIndex }, spec);
                    }
                    else
                    {
                        tmp_m = GetSingleMass4MaxQuantCentroided(new int[] { lIndex - 1, lIndex, lIndex + 1 }, spec);
                    }
                    tmp_intensities.Add(tmp_i);
                    tmp_masses.Add(tmp_m);
                }

                i = nextIndex;
            }
            // Points that fell in no kept window are discarded with the old lists.
            spec.masses = tmp_masses;
            spec.intensities = tmp_intensities;
        }

    }
}
