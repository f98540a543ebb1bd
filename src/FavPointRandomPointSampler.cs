/*
 * Hands out spread-out 2D points from a fixed set of grid.X by grid.Y anchors, favoring the
 * least-used ones. Init builds the anchors once with use counts of zero. GenerateNextPoint picks
 * among the lowest-count anchors, bumps that count, logs the index in _usedPoints and returns the
 * anchor plus random jitter. The Clear methods pop a log entry from the back or front and give its
 * use back. Init must run first, since the other methods read _points.
 */
using Godot;
using System;
using System.Collections.Generic;

public class FavPointRandomPointSampler
{
    /// <summary>
    /// Grid indices of handed-out points; the front is the oldest unless sendToBack inserted there.
    /// </summary>
    List<Vector2I> _usedPoints = new List<Vector2I>();
    (Vector2,int)[,] _points;
    double _jitter;
    Vector2 _cellsize;
    Vector2I _grid;

    //Grid size points per axis
    public void Init(Vector2 area, Vector2I grid, double jitter = 0.3)
    {
        //Cell Width and Jitter factor
        _jitter = jitter;
        _cellsize = area/grid;
        _grid = grid;

        _points = new (Vector2,int)[grid.X, grid.Y];
        for(int i = 0; i < grid.X; i++)
        {
            for(int j = 0; j < grid.Y; j++)
            {
                // Odd rows shift sideways by a quarter cell per column of distance from the
                // center, so the shift grows toward the edges and flips sign across the middle.
                var zigzagoffset = j % 2 * (_cellsize.X/4) * (i - (grid.X/2f));
                // Sine bump over the columns, up to a third of a cell at the middle column, toward
                // smaller Y for rows before the middle row and larger Y after it; an odd grid's
                // center row gets zero.
                var addOn = Math.Sin(i/((float)grid.X-1) * Math.PI) * _cellsize.Y/3 * Math.Sign(j - (grid.Y- 1)/2.0);
                Vector2 p = new Vector2(i * _cellsize.X + zigzagoffset,
					                    j * _cellsize.Y/3 + (float)addOn);
                _points[i,j] = (p, 0);
            }
        }
    }

    public void ClearPreviousPoint()
    {
        if (_usedPoints.Count==0)
            return;

        var removePoint = _usedPoints[_usedPoints.Count-1];
        _usedPoints.RemoveAt(_usedPoints.Count-1);
        _points[removePoint.X, removePoint.Y].Item2-=1;
    }

    public void ClearOldestPoint()
    {
        if (_usedPoints.Count==0)
            return;
            
        var removePoint = _usedPoints[0];
        _usedPoints.RemoveAt(0);
        _points[removePoint.X, removePoint.Y].Item2 -= 1;
    }

    public Vector2 GenerateNextPoint(bool sendToBack = false)
    {
        var lowestQuantityUsed = _points[0,0].Item2;
        for (int i = 0; i < _points.GetLength(0); i++)
        {
            for (int j = 0; j < _points.GetLength(1); j++)
            {
                if(_points[i,j].Item2 < lowestQuantityUsed)
                    lowestQuantityUsed = _points[i,j].Item2;
            }
        }

        List<(float,Vector2I)> usedUp = new List<(float,Vector2I)>();
        for (int i = 0; i < _points.GetLength(0); i++)
        {
            for (int j = 0; j < _points.GetLength(1); j++)
            {
                if (_points[i,j].Item2 == lowestQuantityUsed)
                    usedUp.Add((_points[i,j].Item2,new Vector2I(i,j)));
            }
        }

        var range = _grid.Y;
        // Window of grid.Y either side of the candidate list's middle: a 5x3 grid with all anchors
        // unused gives 15 candidates and indices 4 through 10.
        var min = Mathf.Max(0,usedUp.Count/2 - range);
        var max = Mathf.Min(usedUp.Count - 1, usedUp.Count/2 + range);
        var rand = GD.RandRange(Mathf.Clamp(min, 0, usedUp.Count-1),max);
        var jitterX = (float)GD.RandRange(-_jitter * _cellsize.X, _jitter * _cellsize.X);
        var jitterY = (float)GD.RandRange(-_jitter * _cellsize.Y, _jitter * _cellsize.Y);
        var useI = usedUp[rand].Item2.X;
        var useJ = usedUp[rand].Item2.Y;

        // The tuple and Vector2 are value types, so the jitter below changes only this copy, not
        // the stored anchor.
        var res = _points[useI,useJ];
        _points[useI, useJ].Item2++;
        if(!sendToBack)
            _usedPoints.Add(new Vector2I(useI,useJ));
        else
        {
            // At the front, this entry is the first one ClearOldestPoint releases.
            _usedPoints.Insert(0, new Vector2I(useI,useJ));
        }
        res.Item1.X += jitterX;
        res.Item1.Y += jitterY;
        return res.Item1;
    }
}
