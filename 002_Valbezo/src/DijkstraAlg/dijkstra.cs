/*
 * Defines plain graph data. An Edge links two vertices by their integer ids and carries a weight.
 * A Vertex holds a 2D position, an id, and a dist value that, unlike the other members, stays
 * writable after construction.
 */
namespace DijkstraAlg
{
using UnityEngine;

  /**
* Class that represents an edge in the graph
*/
  public class Edge
  {

    public Edge(int from, int to, double weight){
      this.from = from;
      this.to = to;
      this.weight = weight;
    }

    public int from
    {
      get; private set;
    }

    public int to {
      get; private set;
    }

    public double weight {
      get; private set;
    }
  }

  /**
* Class that represents a vertex (intersection) in the graph
*/
  public class Vertex {
    public Vertex(Vector2 p, int ident){
      this.p = p;
      this.ident = ident;
    }

    public Vector2 p {
      get; private set;
    }

    public int ident {
      get; private set;
    }

    public int dist {
      get; set;
    }
  }
}
