#!/usr/bin/env python3
"""Writes the sample raw folders of samples/ in the plain layout of stubs/README.md.

mse_sample.raw:   MSe run. Function 1 low energy, 2 elevated energy (centroids), 3 lock mass
                  (Glu-fibrinopeptide B 2+, profile). The tryptic peptides of sample.fasta elute
                  as Gaussian peaks; function 1 holds their isotope clusters (charges 1-3),
                  function 2 their b and y fragments at the same retention times.
hdmse_sample.raw: the same for the first protein only, with functions 1 and 2 as drift-bin data
                  in _func001.cdt and _func002.cdt, and mob_cal.csv.

Counts carry Poisson noise, a detector dead-time loss and an m/z error drifting from +6 to +10 ppm
that the lock-mass function shares. Deterministic: python3 samples/make_sample.py [outdir]
"""
import math, os, random, struct, sys

PROTON, WATER = 1.007276467, 18.010564684
# residue: monoisotopic mass, formula C H N O S
RESIDUES = {
    'G': (57.021464, (2, 3, 1, 1, 0)), 'A': (71.037114, (3, 5, 1, 1, 0)),
    'S': (87.032028, (3, 5, 1, 2, 0)), 'P': (97.052764, (5, 7, 1, 1, 0)),
    'V': (99.068414, (5, 9, 1, 1, 0)), 'T': (101.047679, (4, 7, 1, 2, 0)),
    'C': (103.009185, (3, 5, 1, 1, 1)), 'L': (113.084064, (6, 11, 1, 1, 0)),
    'I': (113.084064, (6, 11, 1, 1, 0)), 'N': (114.042927, (4, 6, 2, 2, 0)),
    'D': (115.026943, (4, 5, 1, 3, 0)), 'Q': (128.058578, (5, 8, 2, 2, 0)),
    'K': (128.094963, (6, 12, 2, 1, 0)), 'E': (129.042593, (5, 7, 1, 3, 0)),
    'M': (131.040485, (5, 9, 1, 1, 1)), 'H': (137.058912, (6, 7, 3, 1, 0)),
    'F': (147.068414, (9, 9, 1, 1, 0)), 'R': (156.101111, (6, 12, 4, 1, 0)),
    'Y': (163.063329, (9, 9, 1, 2, 0)), 'W': (186.079313, (11, 10, 2, 1, 0)),
}
# per element: (shift in nominal mass, abundance, mass difference to the lightest isotope)
ISOTOPES = [
    [(0, 0.9893, 0.0), (1, 0.0107, 1.0033548)],
    [(0, 0.999885, 0.0), (1, 0.000115, 1.0062767)],
    [(0, 0.99636, 0.0), (1, 0.00364, 0.9970349)],
    [(0, 0.99757, 0.0), (1, 0.00038, 1.0042169), (2, 0.00205, 2.0042449)],
    [(0, 0.9499, 0.0), (1, 0.0075, 0.9993878), (2, 0.0425, 1.9957959)],
]
RESOLUTION, LTEFF_MM, VEFF = 20000.0, 1800.0, 7200.0
SCAN_SECONDS, PUSHER_HZ, CYCLE_SECONDS, PEAK_SIGMA_SECONDS = 0.7, 20000, 1.6, 4.0
LOCK_MASS_SEQUENCE, LOCK_MASS_EVERY = 'EGVNDNEEGFFSAR', 19
CCS_A, CCS_B, CCS_T0, BIN_MS, BINS = 489.0, 0.5, 0.2, 0.1, 100


def isotope_peaks(formula, mono, keep=0.02):
    """(mass, share) of the isotope peaks of a neutral formula, by nominal shift."""
    dist = [(1.0, 0.0)]
    for count, element in zip(formula, ISOTOPES):
        for _ in range(count):
            new = [[0.0, 0.0] for _ in range(len(dist) + 2)]
            for k, (p, m) in enumerate(dist):
                for shift, ab, dm in element:
                    new[k + shift][0] += p * ab
                    new[k + shift][1] += p * ab * (m + dm)
            dist = [(p, s / p if p > 0 else 0.0) for p, s in new[:8]]
    top = max(p for p, _ in dist)
    return [(mono + m, p) for p, m in dist if p >= keep * top]


def composition(sequence, water):
    f = [sum(RESIDUES[a][1][i] for a in sequence) for i in range(5)]
    if water:
        f[1] += 2
        f[3] += 1
    return f, sum(RESIDUES[a][0] for a in sequence) + (WATER if water else 0.0)


def read_fasta(path):
    proteins, name = [], None
    for line in open(path):
        line = line.strip()
        if line.startswith('>'):
            proteins.append([line[1:].split()[0], ''])
        elif line:
            proteins[-1][1] += line
    return proteins


def tryptic(sequence):
    out, start = [], 0
    for i, a in enumerate(sequence):
        if a in 'KR' and (i + 1 == len(sequence) or sequence[i + 1] != 'P'):
            out.append(sequence[start:i + 1])
            start = i + 1
    if start < len(sequence):
        out.append(sequence[start:])
    return out


def hydrophobicity(sequence):
    scale = dict(zip('ARNDCQEGHILKMFPSTWYV', (0.5, -1.0, -0.8, -1.0, 0.8, -0.7, -0.9, 0.0, -0.5, 2.0,
                                               2.0, -1.3, 1.3, 2.3, 0.2, -0.3, 0.0, 2.5, 1.1, 1.5)))
    return sum(scale[a] for a in sequence) / len(sequence) + 0.02 * len(sequence)


def fragments(sequence, rng, top):
    """Singly charged b and y ions: (m/z, formula, neutral mono, relative yield)."""
    out = []
    for i in range(1, len(sequence)):
        b, y = sequence[:i], sequence[i:]
        fy, my = composition(y, True)
        yield_y = rng.uniform(0.3, 1.0) * (3.0 if y[0] == 'P' else 1.0)
        out.append((my + PROTON, fy, my, yield_y))
        if i > 1:
            fb, mb = composition(b, False)
            out.append((mb + PROTON, fb, mb, rng.uniform(0.1, 0.5)))
    out = [f for f in out if 100 < f[0] < 2000]
    out.sort(key=lambda f: -f[3])
    return out[:top]


def poisson(rng, mean):
    if mean > 50:
        return max(0, int(round(rng.gauss(mean, math.sqrt(mean)))))
    limit, k, p = math.exp(-mean), 0, rng.random()
    while p > limit:
        k += 1
        p *= rng.random()
    return k


def ppm_error(rt_minutes, rng, counts):
    return 6.0 + 4.0 * rt_minutes / 8.5 + rng.gauss(0.0, 20.0 / math.sqrt(counts + 1))


class Peptide:
    def __init__(self, sequence, amount, rt_seconds, rng, top_fragments):
        self.sequence = sequence
        formula, self.mass = composition(sequence, True)
        self.rt = rt_seconds
        self.amount = amount * rng.uniform(0.3, 1.0)
        charges = {2: 1.0}
        if len(sequence) >= 12 or 'H' in sequence[:-1]:
            charges[3] = 0.4 if len(sequence) < 14 else 1.2
        if self.mass < 1100:
            charges[1] = 0.3
        total = sum(charges.values())
        self.ions = []
        for z, share in charges.items():
            ccs = 2.7 * self.mass ** 0.7
            mzz = (self.mass + z * PROTON)
            reduced = mzz * 28.01 / (mzz + 28.01)
            drift_ms = (ccs * math.sqrt(reduced) / (CCS_A * z)) ** (1 / CCS_B) - CCS_T0
            for mass, p in isotope_peaks(formula, self.mass):
                self.ions.append(((mass + z * PROTON) / z, self.amount * share / total * p, drift_ms))
        self.fragment_ions = []
        drift = self.ions[0][2]
        for mz, f, mono, y in fragments(sequence, rng, top_fragments):
            for mass, p in isotope_peaks(f, mono, 0.15):
                self.fragment_ions.append((mass + PROTON, 0.3 * self.amount * y * p, drift))
        for mz, a, d in self.ions:
            self.fragment_ions.append((mz, 0.08 * a, d))

    def elution(self, t_seconds):
        return math.exp(-0.5 * ((t_seconds - self.rt) / PEAK_SIGMA_SECONDS) ** 2)


def make_peptides(proteins, rng, top_fragments, first_rt):
    candidates = []
    for index, (name, sequence) in enumerate(proteins):
        amount = (60000.0, 40000.0, 25000.0)[index % 3]
        for p in tryptic(sequence):
            mass = composition(p, True)[1]
            if len(p) >= 6 and 'C' not in p and 600 < mass < 2500:
                candidates.append((hydrophobicity(p), p, amount))
    candidates.sort()
    return [Peptide(p, amount, first_rt + 15.0 * i, rng, top_fragments)
            for i, (h, p, amount) in enumerate(candidates)]


def observed(rng, expected, pushes):
    """Counts a TDC records, with at most one ion a push: returns (counts, saturated)."""
    true = poisson(rng, expected)
    seen = pushes * (1 - math.exp(-true / pushes))
    return int(round(seen)), seen > 0.6 * pushes


def centroid_scan(ions, t, rng, noise_peaks):
    pushes = SCAN_SECONDS * PUSHER_HZ
    merged = []
    for mz, amount, _ in sorted(ions):
        if merged and mz - merged[-1][0] < mz / RESOLUTION / 2:
            m, a = merged.pop()
            mz, amount = (m * a + mz * amount) / (a + amount), a + amount
        merged.append((mz, amount))
    peaks = []
    for mz, amount in merged:
        counts, saturated = observed(rng, amount, pushes)
        if counts >= 2:
            mz *= 1 + ppm_error(t / 60, rng, counts) * 1e-6
            peaks.append((mz, counts, 2 if saturated else 0))
    for _ in range(noise_peaks):
        peaks.append((rng.uniform(100, 1900), rng.randint(1, 6), 0))
    return sorted(peaks)


def lock_mass_scan(t, rng):
    formula, mono = composition(LOCK_MASS_SEQUENCE, True)
    error = 1 + ppm_error(t / 60, rng, 1e6) * 1e-6
    points = []
    for mass, p in isotope_peaks(formula, mono, 0.05):
        centre = (mass + 2 * PROTON) / 2 * error
        fwhm = centre / RESOLUTION
        for k in range(-12, 13):
            x = centre + k * fwhm / 6
            y = 3000 * p * math.exp(-4 * math.log(2) * ((x - centre) / fwhm) ** 2)
            counts = poisson(rng, y)
            if counts > 0:
                points.append((x, counts, 0))
    return points


def write_dat(path, scans, flags=True):
    with open(path, 'wb') as f:
        f.write(struct.pack('<ii', len(scans), 1 if flags else 0))
        for peaks in scans:
            f.write(struct.pack('<i', len(peaks)))
            f.write(struct.pack('<%df' % len(peaks), *[p[0] for p in peaks]))
            f.write(struct.pack('<%df' % len(peaks), *[p[1] for p in peaks]))
            if flags:
                f.write(bytes(p[2] for p in peaks))


def write_stats(path, kind, times, continuum, pusher_hz):
    with open(path, 'w') as f:
        f.write('# retention time (min), continuum, accurate mass, set mass, TransportRF\n')
        f.write('Type %s\n' % kind)
        for t in times:
            f.write('%.4f %d 0 0 %d\n' % (t / 60, continuum, pusher_hz))


def write_common(folder, name, functions, lock_function, cal_functions):
    os.makedirs(folder, exist_ok=True)
    with open(os.path.join(folder, '_FUNCTNS.INF'), 'wb') as f:
        for n in range(1, functions + 1):
            record = bytearray(416)
            if n == lock_function:
                record[1] |= 0x80
            f.write(record)
    with open(os.path.join(folder, '_HEADER.TXT'), 'w') as f:
        f.write('$$ Acquired Name: %s\n$$ Instrument: Sample QTOF\n' % name)
        for n in cal_functions:
            f.write('$$ Cal Function %d: 0,1,T1\n' % n)
    with open(os.path.join(folder, '_extern.inf'), 'w') as f:
        f.write('Parameters of %s\nCreated by the sample generator SCN924 (Build 1)\n\n' % name)
        f.write('Experimental Instrument Parameters\nPolarity            ES+\nLteff               %.4f\n'
                'Veff                %.4f\nResolution          %.1f\n' % (LTEFF_MM, VEFF, RESOLUTION))
        for n in range(1, functions + 1):
            f.write('\nFunction Parameters - Function %d - TOF MS FUNCTION\nPolarity            ES+\n' % n)
    with open(os.path.join(folder, '_experiment.txt'), 'w') as f:
        for n in range(1, functions + 1):
            f.write('Function %d\nScan duration (secs)        %.3f\n' % (n, SCAN_SECONDS))


def write_cdt(path, scans, times):
    """scans: per scan a list of (bin, m/z, counts, flags); the axis is (s0 + i ds)^2."""
    s0, top = math.sqrt(50.0), math.sqrt(2000.0)
    ds = 1000.0 / RESOLUTION / 2 / (2 * math.sqrt(1000.0))
    length = int((top - s0) / ds) + 1
    with open(path, 'wb') as f:
        f.write(struct.pack('<iiidd', len(scans), BINS, length, s0, ds))
        for points, t in zip(scans, times):
            records = {}
            for b, mz, counts, flag in points:
                x = (math.sqrt(mz) - s0) / ds
                i = int(x)
                left, right = (mz - (s0 + i * ds) ** 2), ((s0 + (i + 1) * ds) ** 2 - mz)
                share = right / (left + right)
                for index, c in ((i, counts * share), (i + 1, counts * (1 - share))):
                    key = (b, index)
                    old = records.get(key, (0.0, 0))
                    records[key] = (old[0] + c, old[1] | flag)
            records = [(k, v) for k, v in sorted(records.items()) if round(v[0]) > 0]
            f.write(struct.pack('<fi', t / 60, len(records)))
            for (b, index), (c, flag) in records:
                f.write(struct.pack('<HifB', b, index, float(round(c)), flag))


def generate(out):
    rng = random.Random(20240611)
    proteins = read_fasta(os.path.join(os.path.dirname(os.path.abspath(__file__)), 'sample.fasta'))

    peptides = make_peptides(proteins, rng, 16, 60.0)
    end = peptides[-1].rt + 60.0
    folder = os.path.join(out, 'mse_sample.raw')
    write_common(folder, 'mse_sample', 3, 3, [])
    le_times = [i * CYCLE_SECONDS for i in range(int(end / CYCLE_SECONDS))]
    he_times = [t + CYCLE_SECONDS / 2 for t in le_times]
    lock_times = le_times[::LOCK_MASS_EVERY]
    for n, times, energy in ((1, le_times, 'ions'), (2, he_times, 'fragment_ions')):
        scans = []
        for t in times:
            ions = [(mz, a * p.elution(t), d) for p in peptides if abs(t - p.rt) < 3.5 * PEAK_SIGMA_SECONDS
                    for mz, a, d in getattr(p, energy)]
            scans.append(centroid_scan(ions, t, rng, 3))
        write_stats(os.path.join(folder, '_func%03d.txt' % n), 'TOF MS', times, 0, PUSHER_HZ)
        write_dat(os.path.join(folder, '_func%03d.dat' % n), scans)
    write_stats(os.path.join(folder, '_func003.txt'), 'TOF MS', lock_times, 1, PUSHER_HZ)
    write_dat(os.path.join(folder, '_func003.dat'), [lock_mass_scan(t, rng) for t in lock_times])

    peptides = make_peptides(proteins[:1], rng, 6, 30.0)
    end = peptides[-1].rt + 30.0
    folder = os.path.join(out, 'hdmse_sample.raw')
    write_common(folder, 'hdmse_sample', 3, 3, [1, 2])
    le_times = [i * CYCLE_SECONDS for i in range(int(end / CYCLE_SECONDS))]
    he_times = [t + CYCLE_SECONDS / 2 for t in le_times]
    lock_times = le_times[::LOCK_MASS_EVERY]
    for n, times, energy in ((1, le_times, 'ions'), (2, he_times, 'fragment_ions')):
        scans = []
        for t in times:
            points = []
            for p in peptides:
                if abs(t - p.rt) > 3 * PEAK_SIGMA_SECONDS:
                    continue
                for mz, a, drift in getattr(p, energy):
                    mz *= 1 + ppm_error(t / 60, rng, a) * 1e-6
                    centre = drift / BIN_MS
                    for b in range(int(round(centre)) - 2, int(round(centre)) + 3):
                        share = math.exp(-0.5 * (b - centre) ** 2) / math.sqrt(2 * math.pi)
                        counts = poisson(rng, 0.03 * a * p.elution(t) * share)
                        if counts >= 2 and 0 <= b < BINS:
                            points.append((b, mz, counts, 0))
            scans.append(points)
        write_stats(os.path.join(folder, '_func%03d.txt' % n), 'TOF MS', times, 1, int(1000 / BIN_MS))
        write_cdt(os.path.join(folder, '_func%03d.cdt' % n), scans, times)
    write_stats(os.path.join(folder, '_func003.txt'), 'TOF MS', lock_times, 1, int(1000 / BIN_MS))
    write_dat(os.path.join(folder, '_func003.dat'), [lock_mass_scan(t, rng) for t in lock_times])
    with open(os.path.join(folder, 'mob_cal.csv'), 'w') as f:
        f.write('* drift time (ms), reduced cross section\n')
        for k in range(8):
            dt = 2.0 + k
            f.write('%.3f,%.2f\n' % (dt, CCS_A * (dt + CCS_T0) ** CCS_B * (1 + rng.gauss(0, 0.003))))


if __name__ == '__main__':
    generate(sys.argv[1] if len(sys.argv) > 1 else os.path.dirname(os.path.abspath(__file__)))
