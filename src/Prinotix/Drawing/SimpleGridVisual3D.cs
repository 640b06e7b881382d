using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Prinotix.Drawing
{
    /// <summary>
    /// A simple grid visual for 3D scene.
    /// </summary>
    /// <remarks>
    /// Usage:
    /// // create grid visual
    /// var gridVisual = new SimpleGridVisual3D
    /// {
    ///     GridSize = new Size(1000, 1000),        // in 3D unit
    ///     WidthCellsCount = 20,                   // Cells Count in X
    ///     HeightCellsCount = 20,                  // Cells count in Y
    ///     LineColor = Colors.Gray,                // Line color
    ///     LineThickness = 1,                      // Line thickness
    /// };
    /// 
    /// //[Optional] for this grid visual to work depends on your Model size and offset
    /// // The following will update the grid for model
    /// 
    /// // so, this function will edit the properties as following:
    /// // gridVisual.GridSize = automatic calculate by ModelBounds;
    /// // gridVisual.CenterPosition = automatic calculate by ModelBounds;
    /// // define the modelVisual3D to parent of current visual 3D
    ///  modelVisual3D.Children.Add(gridVisual);
    ///  gridVisual.UpdateGridForModel(modelVisual3D);
    /// 
    /// </remarks>
    public sealed class SimpleGridVisual3D : ModelVisual3D
    {
        private GeometryModel3D _gridModel;
        public bool AutoScale { get; set; }
        #region Size
        public Size GridSize { get; set; } = new Size(1000, 1000);
        public int WidthCellsCount { get; set; } = 20;
        public int HeightCellsCount { get; set; } = 20;
        #endregion

        #region Style
        public Color LineColor { get; set; } = System.Windows.Media.Colors.Gray;
        public double LineThickness { get; set; } = 0.5;
        #endregion

        #region Position
        public Point3D CenterPosition { get; set; } = new Point3D(0, 0, 0);
        #endregion
        #region Model
        public Rect3D? ModelBounds { get; set; }
        public double AutoScaleFactor { get; set; } = 4;
        #endregion
        /// <summary>
        /// Constructor
        /// </summary>
        public SimpleGridVisual3D()
        {
        }

        #region Methods

        private void CreateGrid()
        {
            var size = GridSize;
            var center = CenterPosition;

            // Auto-scale without ModelBounds falls through to GridSize and CenterPosition
            // unchanged.
            if (AutoScale)
            {
                if (ModelBounds.HasValue)
                {
                    var bounds = ModelBounds.Value;

                    // calculate center of bounds, which is actual center of the geometry.
                    var boundsCenter = new Point3D(
                        bounds.X + bounds.SizeX / 2,
                        bounds.Y + bounds.SizeY / 2,
                        bounds.Z + bounds.SizeZ / 2
                    );

                    // calculate diagonal size of bounds
                    var diagonal = Math.Sqrt(
                        bounds.SizeX * bounds.SizeX +
                        bounds.SizeY * bounds.SizeY +
                        bounds.SizeZ * bounds.SizeZ
                    );

                    // make grid size bigger enough
                    var gridCellSize = diagonal * AutoScaleFactor;
                    // Both sides use the same value, so the grid is always square under
                    // auto-scale; the name says cell size but this is the full grid width. A model
                    // 3 by 4 by 0 has diagonal 5, giving a 20 by 20 grid with the default factor
                    // 4.
                    size = new Size(gridCellSize, gridCellSize);

                    // position the grid down below of bounds

                    center = new Point3D(
                         boundsCenter.X,
                         bounds.Y, // use initial y
                         boundsCenter.Z
                     );

                    // calculate line thickness by diagonal length
                    LineThickness = diagonal / 1000;
                }
            }

            // All lines go into one mesh in the local XZ plane at Y = 0; the translate transform
            // below moves the whole grid into place.
            var mesh = new MeshGeometry3D();

            // half size
            var halfWidth = size.Width / 2;
            var halfHeight = size.Height / 2;

            // spacing per cell
            var widthStep = size.Width / WidthCellsCount;
            // A cell count of zero gives an infinite step, and the loops then emit a single line
            // at the negative edge.
            var heightStep = size.Height / HeightCellsCount;

            // lines horizontal
            for (var z = 0; z <= HeightCellsCount; z++)
            {
                // The loop runs one past the cell count because N cells need N + 1 lines, closing
                // the far edge.
                var zOffset = -halfHeight + z * heightStep;
                AddLine(mesh, new Point3D(-halfWidth, 0, zOffset), new Point3D(halfWidth, 0, zOffset));
            }

            // lines
            for (var x = 0; x <= WidthCellsCount; x++)
            {
                var xOffset = -halfWidth + x * widthStep;
                AddLine(mesh, new Point3D(xOffset, 0, -halfHeight), new Point3D(xOffset, 0, halfHeight));
            }

            // material
            var lineMaterial = new EmissiveMaterial(new SolidColorBrush(
                LineColor));

            // model
            _gridModel = new GeometryModel3D
            {
                Geometry = mesh,
                Material = lineMaterial,
                BackMaterial = lineMaterial
            };

            // transform to center position
            var translateTransform = new TranslateTransform3D(
                center.X,
                center.Y,
                center.Z
            );

            // The mesh is built around the origin, so the centre is applied only here; adding it
            // to the mesh points as well would shift the grid twice.
            _gridModel.Transform = translateTransform;

            // add as content
            Content = _gridModel;
        }

        /// <summary>
        /// Adds a thick line between two points
        /// </summary>
        /// <param name="mesh">mesh to add geometry to</param>
        /// <param name="start">start position</param>
        /// <param name="end">end position</param>
        private void AddLine(MeshGeometry3D mesh, Point3D start, Point3D end)
        {
            // direction vector
            var lineDirectionVector = end - start;
            // The normalized direction gives the sideways widening within the XZ plane.
            lineDirectionVector.Normalize();

            // thickness offset
            var thicknessOffset = Vector3D.CrossProduct(lineDirectionVector, new Vector3D(0, 1, 0)) * (LineThickness / 2);

            // Each line appends four positions, so new triangle indices must be offset by the
            // count that existed before this call.
            var index = mesh.Positions.Count;

            // define four corners
            mesh.Positions.Add(new Point3D(start.X - thicknessOffset.X, start.Y - thicknessOffset.Y, start.Z - thicknessOffset.Z));
            // The quad lies flat in the XZ plane, so it shows when seen straight from above.
            mesh.Positions.Add(new Point3D(start.X + thicknessOffset.X, start.Y + thicknessOffset.Y, start.Z + thicknessOffset.Z));
            mesh.Positions.Add(new Point3D(end.X + thicknessOffset.X, end.Y + thicknessOffset.Y, end.Z + thicknessOffset.Z));
            mesh.Positions.Add(new Point3D(end.X - thicknessOffset.X, end.Y - thicknessOffset.Y, end.Z - thicknessOffset.Z));

            // triangle 01
            mesh.TriangleIndices.Add(index);
            // Both triangles share corners index and index + 2, splitting the quad along its
            // diagonal. BackMaterial is set so the quad shows from either side.
            mesh.TriangleIndices.Add(index + 1);
            mesh.TriangleIndices.Add(index + 2);

            // triangle 02
            mesh.TriangleIndices.Add(index);
            mesh.TriangleIndices.Add(index + 2);
            mesh.TriangleIndices.Add(index + 3);
        }

        /// <summary>
        /// Rebuilds the grid to reflect the current settings.
        /// </summary>
        public void UpdateGrid()
        {
            // Content is cleared before the rebuild, so any earlier grid model is dropped rather
            // than kept alongside the new one.
            if (Content is not null)
            {
                Content = null;
            }

            CreateGrid();
        }
        public void UpdateGridForModel(Rect3D modelBounds)
        {
            ModelBounds = modelBounds;
            // Calling this turns AutoScale on for good, so later UpdateGrid calls keep sizing from
            // the stored bounds.
            AutoScale = true;
            UpdateGrid();
        }
        public void UpdateGridForModel(ModelVisual3D model)
        {
            // A null model or empty content leaves the grid as it is.
            if (model?.Content != null)
            {
                // Model3D.Bounds does not include the model's transform, so the grid follows the
                // untransformed content.
                var modelBounds = model.Content.Bounds;
                UpdateGridForModel(modelBounds);
            }
        }
        public void UpdateGridForModel(Model3D model)
        {
            if (model != null)
            {
                var modelBounds = model.Bounds;
                UpdateGridForModel(modelBounds);
            }
        }
        #endregion
    }
}
