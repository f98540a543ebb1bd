/*
 * Shows a collection of fav points as a bar of star nodes and runs their add and remove animations
 * as coroutines. FavPointDataCollection holds the point data. FavPointBar keeps at most
 * MaxVisiblePoints stars for the newest points, recycles nodes through a pool, and places them
 * with a random point sampler. Each change updates the data first, then the stars, then Number's
 * own collection, which counts up or down one step at a time. _Ready must run before any
 * coroutine, because it loads the scene, the sampler and the reserved pool node.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Godot;

public partial class FavPointBar : Control
{
    /// <summary>
    /// Sets roughly how many times the number animation plays in one batch, through playInterval in
    /// AddPoints.
    /// </summary>
    public static int MaxFavToAnimate = 5;

    public int MaxVisiblePoints = 30;
    public Vector2 DefaultStarSize = new(150, 150);

    [Export] public CurveAnimator EnterBattleCurveAnimator;
    [Export] public CurveAnimator EnterBattleExplosionCurveAnimator;
    [Export] public CurveAnimator ExitBattleCurveAnimator;

    public int Points => FavCollection.Count;
    public int BattleHealth => FavCollection.BattleHealth;

    public FavPointDataCollection FavCollection = new();

    [Export] public VFX_Number_FavPoint Number;
    /// <summary>
    /// Ordered from oldest to newest, so the last entry is the star that DestroyFavPoint removes.
    /// </summary>
    private List<FavPoint> _stars = new();
    /// <summary>
    /// Slot 0 holds a hidden node kept for restoring an older point in DestroyFavPoint.
    /// CreateFavPoint only takes from slot 1 onward, so slot 0 stays filled.
    /// </summary>
    private List<FavPoint> _starPool = new();

    [Export] private Vector2I _favPointGridSize;
    [Export] private float _jitter;

    private PackedScene _favPointScene;
    private Control _starContainer;
    private FavPointRandomPointSampler _pointSampler;

    public IEnumerable<FavPoint> Stars => _stars;

    public override void _Ready()
    {
        _favPointScene = ResourceLoader.Load<PackedScene>(path: "res://Core/FavPoint/FavPoint.tscn");
        _starContainer = GetNode<Control>(path: "%StarContainer");

        Visible = false;

        _pointSampler = new FavPointRandomPointSampler();
        _pointSampler.Init(
            _starContainer.Size,
            _favPointGridSize,
            _jitter
        );

        // Fills the reserved slot 0 of the pool and keeps it hidden until a point is restored.
        var pool = _favPointScene.Instantiate<FavPoint>();
        pool.FavPointData = new FavPointData();
        _starPool.Add(pool);
        _starContainer.AddChild(pool);
        pool.Visible = false;
    }

    private FavPoint CreateFavPoint(FavPointData favPointData)
    {
        FavPoint favPoint;

        // At the cap the oldest visible star is reused, and the sampler drops its oldest position
        // to match.
        if (_stars.Count >= MaxVisiblePoints)
        {
            favPoint = _stars[0];
            _stars.RemoveAt(0);
            _pointSampler.ClearOldestPoint();
        }
        else
        {
            if (_starPool.Count > 1)
            {
                favPoint = _starPool[1];
                _starPool.RemoveAt(1);
                favPoint.AutoDisable = false;
            }
            else
            {
                favPoint = _favPointScene.Instantiate<FavPoint>();
                favPoint.FavPointData = favPointData;
                _starContainer.AddChild(favPoint);
            }
        }

        favPoint.FavPointData = favPointData;
        // Moves the new star to the end of the container's children so it draws over the older
        // stars.
        favPoint.MoveToFront();
        _stars.Add(favPoint);

        favPoint.RefreshView();

        // Initialize animation.
        favPoint.Scale = Vector2.One;
        favPoint.Position = _pointSampler.GenerateNextPoint(false) - favPoint.Size / 2;
        favPoint.GetNode<Control>(path: "Star2").Rotation = GD.Randf() * 2 * Mathf.Pi;
        favPoint.Play_Appear();

        return favPoint;
    }

    /// <returns>True if the destroyed point dealt damage.</returns>
    private bool DestroyFavPoint()
    {
        // The newest star is taken before DestroyPoint runs, because DestroyPoint acts on the last
        // data entry, which this star shows.
        var currentStar = _stars[_stars.Count - 1];
        int pointCountBeforeDestruction = Points;
        bool dealtDamage = FavCollection.DestroyPoint();

        if (dealtDamage)
        {
            currentStar.Play_Disappear();
            currentStar.AutoDisable = true;

            // Load historical point from FavCollection.
            if (pointCountBeforeDestruction > MaxVisiblePoints)
            {
                var newStar = _starPool[0];
                newStar.AutoDisable = false;

                // Example with a cap of 30: 32 points before, so indices 2..31 were visible. Index
                // 31 is removed, and index 32-30-1 = 1 becomes visible at the front.
                int index = pointCountBeforeDestruction - MaxVisiblePoints - 1;
                newStar.FavPointData = FavCollection.FavPoints[index];
                newStar.RefreshView();

                newStar.Position = _pointSampler.GenerateNextPoint(true) - newStar.Size / 2;
                newStar.Play_Default();

                // Index 0 makes the restored oldest point draw behind every other star.
                _starContainer.MoveChild(newStar, 0);
                _stars.Insert(0, newStar);
                _starPool.RemoveAt(0);
            }

            // The freed star goes to the end of the pool. If the pool held only the reserved node,
            // this star becomes the new slot 0.
            _stars.Remove(currentStar);
            _starPool.Add(currentStar);

            _pointSampler.ClearPreviousPoint();
            return true;
        }
        else
        {
            // Only the shield was stripped and the point stays, so the same star just redraws.
            currentStar.RefreshView();
            return false;
        }
    }

    public IEnumerator AddPoints(int amount, bool shielded = false, bool animateSimultaneously = false)
    {
        // Example: with BattleHealth 10, an amount of -15 becomes -10, and an add cannot overflow
        // int.
        amount = Mathf.Clamp(amount, min: -BattleHealth, max: int.MaxValue - BattleHealth);

        if (amount == 0)
            yield break;

        // Example: an amount of 12 gives an interval of 2, so the number animates at i = 0, 2,
        // 4... and always on the last step.
        int playInterval = Mathf.Max(1, Mathf.Abs(amount) / MaxFavToAnimate);

        // Add fav point.
        if (amount > 0)
        {
            FavPointData[] newPoints = new FavPointData[amount];

            for (int i = 0; i < amount; ++i)
            {
                var data = new FavPointData(shielded);
                FavCollection.AddPoint(data);
                newPoints[i] = data;
            }

            for (int i = 0; i < amount; ++i)
            {
                bool lastPoint = i == amount - 1;
                // Only the last step waits for the full animation. With animateSimultaneously set,
                // every earlier step skips its number animation.
                bool skipIncreaseAnimation = !lastPoint && (animateSimultaneously || i % playInterval != 0);

                yield return IncreasePoints(favPoint: newPoints[i], skipIncreaseAnimation, waitForFullAnimation: lastPoint);
            }
        }
        else
        {
            // Visible stars show the newest points in collection order, so the last star matches
            // the point that DestroyPoint takes. Each destruction below keeps that order.
            for (int i = 0; i < _stars.Count; ++i)
            {
                _stars[i].FavPointData = FavCollection.FavPoints[Points - _stars.Count + i];
                _stars[i].RefreshView();
            }

            int dealtDamage = 0;

            // Every destruction runs immediately. Afterwards, the loop below animates the number
            // only once for each point that dealt damage, so removing a shield changes no count.
            for (int i = 0; i < Mathf.Abs(amount); ++i)
            {
                dealtDamage += DestroyFavPoint() ? 1 : 0;
            }

            for (int i = 0; i < dealtDamage; ++i)
            {
                bool lastPoint = i == dealtDamage - 1;
                bool skipIncreaseAnimation = !lastPoint && (animateSimultaneously || i % playInterval != 0);

                yield return DecreasePoints(skipIncreaseAnimation, waitForFullAnimation: lastPoint);
            }
        }
    }

    public IEnumerator AddPoints(IEnumerable<FavPointData> favPoints)
    {
        FavCollection.AddPoints(favPoints);

        List<FavPointData> favList = favPoints.ToList();
        // Example: 120 points give an interval of 3, so the number animates on every third point
        // and on the last.
        int playInterval = 1 + favList.Count / 50;

        for (int i = 0; i < favList.Count; ++i)
        {
            bool lastPoint = i == favList.Count - 1;
            bool skipIndividualIncreaseAnimation = i % playInterval != 0 && !lastPoint;
            yield return IncreasePoints(
                favList[i],
                skipIndividualIncreaseAnimation,
                waitForFullAnimation: lastPoint
            );
        }
    }

    private IEnumerator IncreasePoints(
        FavPointData favPoint,
        bool skipIncreaseAnimation,
        bool waitForFullAnimation)
    {
        CreateFavPoint(favPoint);

        Visible = true;

        // Number keeps its own collection, which grows one point per step so that its count
        // follows the animation.
        Number.FavCollection.AddPoint(favPoint);
        // Skip the Number animation if we want to animate simultaneous points.
        if (!skipIncreaseAnimation)
        {
            yield return Number.Play_IncreaseNumber(waitForFullAnimation);
        }
    }

    private IEnumerator DecreasePoints(bool skipAnimation, bool waitForFullAnimation)
    {
        Number.FavCollection.ClearPoint();

        if (!skipAnimation)
        {
            yield return Number.Play_DecreaseNumber(waitForFullAnimation);
        }

        // The bar hides once Number's mirrored count reaches zero.
        if (Number.FavCollection.Count <= 0)
            Visible = false;
    }

    public IEnumerator ClearPoints()
    {
        // Returns the coroutine without running it, so the caller must iterate it for anything to
        // happen.
        return AddPoints(amount: -BattleHealth);
    }
}

/// <summary>
/// Ordered list of point data, with shielded points at the front and unshielded points at the back.
/// </summary>
public class FavPointDataCollection
{
    private List<FavPointData> _favPointData = new();
    public ReadOnlyCollection<FavPointData> FavPoints => _favPointData.AsReadOnly();

    public int Count => _favPointData.Count;
    public int BattleHealth => _favPointData.Sum(selector: x => x.BattleHealth);

    public void Clear() => _favPointData.Clear();

    public void AddPoint(FavPointData point)
    {
        // Shielded points go to the front, so DestroyPoint, which works from the back, reaches
        // unshielded points first.
        if (point.Shielded)
            _favPointData.Insert(0, point);
        else
            _favPointData.Add(point);
    }

    public void AddPoints(IEnumerable<FavPointData> points)
    {
        foreach (var point in points)
            AddPoint(point);
    }

    /// <summary>
    /// Destroys a fav point and if the point is not shielded returns true indicating that the destroyed point dealt damage.
    /// If the point is shielded only the shielded component of the point is destroyed, and false is returned indicating no damage was dealt.
    /// </summary>
    /// <returns>True if the destroyed point dealt damage.</returns>
    public bool DestroyPoint()
    {
        var point = _favPointData[_favPointData.Count - 1];
        if (point.Shielded)
        {
            point.Shielded = false;
            return false;
        }

        _favPointData.RemoveAt(_favPointData.Count - 1);

        return true;
    }

    public void ClearPoint()
    {
        // Removes the last entry with no shield check and does nothing when the list is empty.
        if (_favPointData.Count > 0)
            _favPointData.RemoveAt(_favPointData.Count - 1);
    }
}
