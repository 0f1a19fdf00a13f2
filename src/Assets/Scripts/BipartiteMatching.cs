/*
 * Finds a maximum matching between two vertex groups using Hopcroft–Karp phases. In each phase,
 * BFS builds layers outward from the unmatched first-group vertices, and DFS then follows only
 * those layers to make vertex-disjoint shortest augmenting paths. Both groups share one index
 * space: the first group is [0, sizeG1) and the second is [sizeG1, sizeG1 + sizeG2). The result is
 * left in PairG1 and PairG2, where NIL marks an unmatched vertex.
 */
using System.Collections.Generic;
using System.Linq;

class BipartiteMatching {
    // Hopcroft Karp Algorithm
    bool[,] Adjacency;
    public int[] PairG1;
    public int[] PairG2;
    /// <summary>
    /// Sentinel index one past every vertex, so Dist[NIL] is a real slot; for sizeG1 = 2 and sizeG2
    /// = 3, the second group is 2..4 and NIL is 5.
    /// </summary>
    public int NIL;
    int[] Dist;

    int g1Start;
    int g1End;
    int g2Start;
    int g2End;
    
    public BipartiteMatching(bool[,] adj, int sizeG1, int sizeG2) {
        // Rows are first-group vertices and columns are global second-group indices, so adj needs
        // at least sizeG1 rows and sizeG1 + sizeG2 columns.
        Adjacency = adj;
        g1Start = 0;
        g1End = g1Start + sizeG1;
        g2Start = g1End;
        g2End = g2Start + sizeG2;

        int ind = g2End;
        
        Dist = new int[g2End + 1];
        
        NIL = Dist.Length - 1;

        PairG1 = Enumerable.Repeat(NIL, ind).ToArray();
        PairG2 = Enumerable.Repeat(NIL, ind).ToArray();
    }

    /// <summary>
    /// Counts only augmentations made in this call; pairings stay in the fields, so a second call
    /// finds no augmenting path and returns 0.
    /// </summary>
    public int HopcroftKarp() {
        int matching = 0;

        while (BFS()) {
            for (int u = g1Start; u < g1End; u++) {
                if (PairG1[u] == NIL) {
                    if (DFS(u)) {
                        matching++;
                    }
                }
            }
        }

        return matching;
    }

    bool DFS(int v) {
        if (v != NIL) {
            for (int u = g2Start; u < g2End; u++) {
                if (Adjacency[v, u]) {
                    // Follows only edges into the next layer; for a free u, PairG2[u] is NIL, so
                    // this compares against the shortest augmenting path length.
                    if (Dist[PairG2[u]] == Dist[v] + 1) {
                        if (DFS(PairG2[u])) {
                            // U <-> V are now paired
                            PairG2[u] = v;
                            PairG1[v] = u;
                            return true;
                        }
                    }
                }
            }
            Dist[v] = int.MaxValue;
            return false;
        }
        return true;
    }

    bool BFS() {
        Queue<int> q = new Queue<int>();

        for (int v = g1Start; v < g1End; v++) {
            if(PairG1[v] == NIL) {
                Dist[v] = 0;
                q.Enqueue(v);
            } else {
                Dist[v] = int.MaxValue;
            }
        }

        // Stays infinite unless a free second-group vertex is reached, which is what the return
        // value reports.
        Dist[NIL] = int.MaxValue;

        while(q.Count > 0) {
            int v = q.Dequeue();

            if(Dist[v] < Dist[NIL]) {
                for(int u = g2Start; u < g2End; u++) {
                    if(Adjacency[v, u]) {
                        if(Dist[PairG2[u]] == int.MaxValue) {
                            Dist[PairG2[u]] = Dist[v] + 1;
                            q.Enqueue(PairG2[u]);
                        }
                    }
                }
            }
        }

        return Dist[NIL] != int.MaxValue;
    }

}
