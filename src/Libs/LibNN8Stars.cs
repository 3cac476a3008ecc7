/*
 * Encodes board positions as three-plane tensors and defines five TorchSharp convolutional
 * networks with a value head and a policy head that consume them. A caller chooses a NetVersion,
 * obtains a freshly initialized module from GetNetStructure, and builds a matching batch with
 * CreateNetTensor. The module's forward maps an [N,3,10,10] batch to a pair of row-wise softmax
 * outputs: three values per position and one value per board point (100). Helpers save a newly
 * built network to a file, resolve a NetVersion from its name, and copy a 2D result tensor into a
 * float array. Every network class repeats one layout and differs only in how many residual passes
 * it runs and how many filters its end convolutions have.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Numerics;
using TorchSharp;
using TorchSharp.Modules;
using static TorchSharp.torch;
using static TorchSharp.torch.nn;

namespace AvalonPellaTro.Libs;

/// <summary>
/// Stateless static helpers plus the nested network classes; nothing here keeps state between calls
/// apart from the static size fields inside each network class.
/// </summary>
internal class LibNN8Stars
{
    /// <summary>
    /// Every call builds a new module with newly initialized weights. The versions map to residual
    /// pass counts 3, 7, 1, 5 and 5. An enum value outside the five declared ones gets null, so
    /// callers that save or run the result must not pass such a value.
    /// </summary>
    internal static Module<Tensor, (Tensor, Tensor)> GetNetStructure(NetVersion netVersion)
    {
        switch (netVersion)
        {
            case NetVersion.Net_01:
                return new ComplexNet01();
            case NetVersion.Net_02:
                return new ComplexNet02();
            case NetVersion.Net_03:
                return new ComplexNet03();
            case NetVersion.Net_04:
                return new ComplexNet04();
            case NetVersion.Net_05:
                return new ComplexNet05();
            default:
                return null;
        }
    }
    /// <summary>
    /// The encoding does not depend on the network: every declared version routes to GetTensor01,
    /// so all five networks take the same [N,3,BoardSize,BoardSize] float layout. An undeclared
    /// version returns null.
    /// </summary>
    internal static Tensor CreateNetTensor(NetVersion netVersion, List<byte[]> ListOfPositions, List<List<int[]>> allMoves, bool GPU)
    {
        switch (netVersion)
        {
            case NetVersion.Net_01:
                return GetTensor01(ListOfPositions, allMoves, GPU);
            case NetVersion.Net_02:
                return GetTensor01(ListOfPositions,allMoves, GPU);
            case NetVersion.Net_03:
                return GetTensor01(ListOfPositions, allMoves, GPU);
            case NetVersion.Net_04:
                return GetTensor01(ListOfPositions, allMoves, GPU);
            case NetVersion.Net_05:
                return GetTensor01(ListOfPositions, allMoves, GPU);
            default:
                return null;
        }
    }
    /// <summary>
    /// Each entry of ListOfPositions is one batch slice. The same byte array holds the row-major
    /// board cells and, at MoveTurnIndex, the stone value of the side whose planes come first.
    /// allMovesPositions must have at least as many entries as ListOfPositions. An empty list gives
    /// a tensor with a leading dimension of 0.
    /// </summary>
    private static Tensor GetTensor01(List<byte[]> ListOfPositions, List<List<int[]>> allMovesPositions, bool GPU)
    {
        var startInx = 0;
        var lastBatchIndex = ListOfPositions.Count - 1;
        var numSlices = ListOfPositions.Count;
        // The networks' Linear layer sizes assume 10x10 planes, so this value must be 10 for the
        // encoded batch to fit them.
        var boardSize = StaticMath8Stars.BoardSize;  //puede ser 11x11
        // numSlices, 3 , 10, 10
        var arrayTer = new float[numSlices, 3, boardSize, boardSize];
        for (int iBatchNumber = startInx; iBatchNumber <= lastBatchIndex; iBatchNumber++)
        {
            // Cells whose byte equals this value go to plane 0. Any other nonzero byte goes to
            // plane 1, whatever its value.
            var oneColor = ListOfPositions[iBatchNumber][StaticMath8Stars.MoveTurnIndex];
            for (int a = 0; a < boardSize; a++)
            {
                for (int b = 0; b < boardSize; b++)
                {
                    // Row-major lookup: with boardSize 10, row 2 and column 3 read byte 23.
                    var pX = a * boardSize + b;
                    var val = ListOfPositions[iBatchNumber][pX];
                    // A zero byte is an empty cell and leaves all planes at 0.
                    if (val == 0)
                        continue;
                    if (val == oneColor)
                    {
                        arrayTer[iBatchNumber, 0, a, b] = 1.0f;
                        continue;
                    }
                    // Reached only for a nonzero stone that differs from the side-to-move value.
                    arrayTer[iBatchNumber, 1, a, b] = 1.0f;
                }
            }
            // Each move is read as {row, col}. A row or column outside 0..boardSize-1 throws
            // IndexOutOfRangeException.
            var allMoves = allMovesPositions[iBatchNumber]; // int[]{ row,col}
            for (int j = 0; j < allMoves.Count; j++)
            {
                var a = allMoves[j][0];
                var b = allMoves[j][1];
                // Listing the same move twice just writes 1.0 again. An empty move list leaves
                // plane 2 all zero.
                arrayTer[iBatchNumber, 2, a, b] = 1.0f;
            }
        }
        Tensor outTensor;
        // The whole batch is built in managed memory first and copied into a tensor in one call;
        // CUDA must be available when GPU is true.
        if (GPU)
            outTensor = torch.tensor((arrayTer), device: torch.CUDA);
        else
            outTensor = torch.tensor(arrayTer);
        return outTensor;

    }
    /// <summary>
    /// Builds the same three planes as GetTensor01 with the same indexing rules and preconditions,
    /// but as booleans, giving a Bool tensor instead of float.
    /// </summary>
    private static Tensor GetTensorBits(List<byte[]> ListOfPositions, List<List<int[]>> allMovesPositions, bool GPU)
    {
        var startInx = 0;
        var lastBatchIndex = ListOfPositions.Count - 1;
        var numSlices = ListOfPositions.Count;
        var boardSize = StaticMath8Stars.BoardSize;  //puede ser 11x11
        // numSlices, 3 , 10, 10
        var arrayTer = new bool[numSlices, 3, boardSize, boardSize];
        for (int iBatchNumber = startInx; iBatchNumber <= lastBatchIndex; iBatchNumber++)
        {
            var oneColor = ListOfPositions[iBatchNumber][StaticMath8Stars.MoveTurnIndex];
            for (int a = 0; a < boardSize; a++)
            {
                for (int b = 0; b < boardSize; b++)
                {
                    var pX = a * boardSize + b;
                    var val = ListOfPositions[iBatchNumber][pX];
                    if (val == 0)
                        continue;
                    if (val == oneColor)
                    {
                        arrayTer[iBatchNumber, 0, a, b] = true;
                        continue;
                    }
                    arrayTer[iBatchNumber, 1, a, b] = true;
                }
            }
            var allMoves = allMovesPositions[iBatchNumber]; // int[]{ row,col}
            for (int j = 0; j < allMoves.Count; j++)
            {
                var a = allMoves[j][0];
                var b = allMoves[j][1];
                arrayTer[iBatchNumber, 2, a, b] = true;
            }
        }
        Tensor outTensor;
        // The Bool scalar type is given explicitly so the tensor keeps boolean storage rather than
        // a numeric type.
        if (GPU)
            outTensor = torch.tensor((arrayTer), ScalarType.Bool, device: torch.CUDA);
        else
            outTensor = torch.tensor(arrayTer, ScalarType.Bool);
        return outTensor;
    }
    /// <summary>
    /// Three residual passes, with three filters in each end convolution. The input must be
    /// [N,3,10,10] float on the same device as the module's parameters.
    /// </summary>
    public class ComplexNet01 : Module<Tensor, (Tensor, Tensor)>
    {
        /// <summary>
        /// Sizes are fixed static values, not constructor arguments, so every instance of this
        /// class has the same shape.
        /// </summary>
        private static int BoardSize = 10;
        private static int BoardPoints = BoardSize * BoardSize;
        private static int cnnFiltersResBlock = 256; //conv = cantidad de filtros de salida

        private static int convEndFiltersValNet = 3;
        private static int convEndFiltersPolNet = 3;
        /// <summary>
        /// 100 board points times 3 end filters gives 300 inputs to the first Linear of each head.
        /// </summary>
        private static int FlattenOutValNet = BoardPoints * convEndFiltersValNet;
        private static int FlattenOutPolNet = BoardPoints * convEndFiltersPolNet;

        /// <summary>
        /// Dropout only zeroes activations while the module is in training mode; in eval mode it
        /// passes values through.
        /// </summary>
        private static float DropOut = 0.1f;
        private static int inputChannels = 3;

        private static int LayerValNeurons = 256;
        private static int OutputValValues = 3; //win-loss-density
        private static int LayerPolNeurons = 256;
        private static int OutputPolValues = BoardPoints;

        /// <summary>
        /// The two heads are built as Sequential stacks so each one is a single registered
        /// submodule.
        /// </summary>
        private readonly Module<Tensor, Tensor> LinLayersValNet;
        private readonly Module<Tensor, Tensor> LinLayersPolNet;
        private Module<Tensor, Tensor> conv_start;
        private Module<Tensor, Tensor> conv_endValNet;
        private Module<Tensor, Tensor> conv_endPolNet;
        /// <summary>
        /// A single ResNetUnit instance: forward applies it repeatedly, so all residual passes
        /// share one set of weights.
        /// </summary>
        private Module<Tensor, Tensor> resNetBlock;
        private Module<Tensor, Tensor> flat_01;
        private Module<Tensor, Tensor> linVal_1;
        private Module<Tensor, Tensor> linVal_2;
        private Module<Tensor, Tensor> linPol_1;
        private Module<Tensor, Tensor> linPol_2;
        /// <summary>
        /// Every field must be assigned before RegisterComponents at the end, because that call
        /// registers the module fields found on this instance; a module assigned later would be
        /// left out of parameters and saved files.
        /// </summary>
        public ComplexNet01() : base(nameof(ComplexNet01))
        {
            // A 3x3 kernel with padding 1 keeps the 10x10 spatial size, giving [N,256,10,10].
            conv_start = Conv2d(inputChannels, cnnFiltersResBlock, 3, padding: 1); // intro
            // A 1x1 convolution changes only the channel count, from 256 down to the end filter
            // count, keeping 10x10.
            conv_endValNet = Conv2d(cnnFiltersResBlock, convEndFiltersValNet, 1); // final value net 
            conv_endPolNet = Conv2d(cnnFiltersResBlock, convEndFiltersPolNet, 1); // final Policy net
            resNetBlock = new ResNetUnit();
            flat_01 = Flatten();
            linVal_1 = Linear(FlattenOutValNet, LayerValNeurons);
            linVal_2 = Linear(LayerValNeurons, OutputValValues);
            linPol_1 = Linear(FlattenOutPolNet, LayerPolNeurons);
            linPol_2 = Linear(LayerPolNeurons, OutputPolValues);

            // Order matters: flatten [N,3,10,10] to [N,300], Linear to 256, ReLU, dropout, Linear
            // to 3, then softmax.
            var valModuleSeq = new List<(string, torch.nn.Module<Tensor, Tensor>)>();
            valModuleSeq.Add(("Flat", torch.nn.Flatten()));
            valModuleSeq.Add(("LinVal01", linVal_1));
            valModuleSeq.Add(("Relu01", torch.nn.ReLU()));
            valModuleSeq.Add(("Drop", torch.nn.Dropout(DropOut)));
            valModuleSeq.Add(("LinVal02", linVal_2));
            // Softmax over dimension 1 makes each row of the [N,3] output sum to 1.
            valModuleSeq.Add(("SoftMax", torch.nn.Softmax(1)));

            LinLayersValNet = torch.nn.Sequential(valModuleSeq);


            // Same stack as the value head, but the last Linear outputs 100 values, one per board
            // point, so each row is a distribution over cells.
            var polModuleSeq = new List<(string, torch.nn.Module<Tensor, Tensor>)>();
            polModuleSeq.Add(("Flat", torch.nn.Flatten()));
            polModuleSeq.Add(("LinPol01", linPol_1));
            polModuleSeq.Add(("Relu01", torch.nn.ReLU()));
            polModuleSeq.Add(("Drop", torch.nn.Dropout(DropOut)));
            polModuleSeq.Add(("LinPol02", linPol_2));
            polModuleSeq.Add(("SoftMax", torch.nn.Softmax(1)));
            LinLayersPolNet = torch.nn.Sequential(polModuleSeq);

            // Registers conv_start, the end convolutions, resNetBlock, the two heads and the
            // Linear fields as submodules; the Linear layers are reached both directly and through
            // the Sequentials.
            RegisterComponents();
        }
        /// <summary>
        /// Intermediate tensors are scoped with using and released when forward returns. The two
        /// head outputs are not, so the caller owns them and must dispose them.
        /// </summary>
        public override (Tensor, Tensor) forward(Tensor input)
        {
            using var convStart = conv_start.forward(input);
            using var tensorOut1 = torch.nn.functional.relu(convStart);
            // The same block is applied three times in a row; each pass keeps the [N,256,10,10]
            // shape that the skip addition needs.
            using var resNet01 =  resNetBlock.forward(tensorOut1);        //-- resnet1
            using var resNet02 = resNetBlock.forward(resNet01);
            using var resNet03 = resNetBlock.forward(resNet02);        //-- resnet3
            // Both heads read the same final trunk tensor and differ only from their 1x1
            // convolutions onward.
            using var convEndValNet = conv_endValNet.forward(resNet03);     // vn end shape
            using var convEndPolNet = conv_endPolNet.forward(resNet03);     // pol end shape

            var valOut = LinLayersValNet.forward(convEndValNet);
            var polOut = LinLayersPolNet.forward(convEndPolNet);
            return (valOut, polOut);
        }

        /// <summary>
        /// A residual step: conv, ReLU, the same conv again, ReLU, then the block's input is added
        /// back.
        /// </summary>
        private class ResNetUnit : Module<Tensor, Tensor>
        {
            private Conv2d ConvModule;
            public ResNetUnit() : base("ResNetUnit")
            {
                // In channels equal out channels and padding keeps 10x10, so the output shape
                // matches the input and the skip addition is element-wise.
                ConvModule = Conv2d(cnnFiltersResBlock, cnnFiltersResBlock, 3, padding: 1); // para resnet
                RegisterComponents();
            }
            public override Tensor forward(Tensor input)
            {
                // Scoping the input with using disposes the tensor passed in when this method
                // returns, so a caller cannot read it after this call.
                using var inputX = input;
                using var convM = ConvModule.forward(input);
                using var tensorOut1 = torch.nn.functional.relu(convM);
                using var conMx = ConvModule.forward(tensorOut1);
                using var reluOut = torch.nn.functional.relu(conMx);
                // Element-wise sum of the second ReLU output and the original input; this new
                // tensor is returned undisposed.
                var tensorOut2 = reluOut + inputX;

                return tensorOut2;
            }
        }
    }
    /// <summary>
    /// Seven residual passes, with two filters in each end convolution.
    /// </summary>
    public class ComplexNet02 : Module<Tensor, (Tensor, Tensor)>
    {
        private static int BoardSize = 10;
        private static int BoardPoints = BoardSize * BoardSize;
        private static int cnnFiltersResBlock = 256; //conv = cantidad de filtros de salida

        /// <summary>
        /// Two filters give 100 × 2 = 200 inputs to each head's first Linear.
        /// </summary>
        private static int convEndFiltersValNet = 2;
        private static int convEndFiltersPolNet = 2;
        private static int FlattenOutValNet = BoardPoints * convEndFiltersValNet;
        private static int FlattenOutPolNet = BoardPoints * convEndFiltersPolNet;

        private static float DropOut = 0.1f;
        private static int inputChannels = 3;

        private static int LayerValNeurons = 256;
        private static int OutputValValues = 3; //win-loss-density
        private static int LayerPolNeurons = 256;
        private static int OutputPolValues = BoardPoints;

        private readonly Module<Tensor, Tensor> LinLayersValNet;
        private readonly Module<Tensor, Tensor> LinLayersPolNet;
        private Module<Tensor, Tensor> conv_start;
        private Module<Tensor, Tensor> conv_endValNet;
        private Module<Tensor, Tensor> conv_endPolNet;
        private Module<Tensor, Tensor> resNetBlock;
        private Module<Tensor, Tensor> flat_01;
        private Module<Tensor, Tensor> linVal_1;
        private Module<Tensor, Tensor> linVal_2;
        private Module<Tensor, Tensor> linPol_1;
        private Module<Tensor, Tensor> linPol_2;
        public ComplexNet02() : base(nameof(ComplexNet02))
        {
            conv_start = Conv2d(inputChannels, cnnFiltersResBlock, 3, padding: 1); // intro
            conv_endValNet = Conv2d(cnnFiltersResBlock, convEndFiltersValNet, 1); // final value net 
            conv_endPolNet = Conv2d(cnnFiltersResBlock, convEndFiltersPolNet, 1); // final Policy net
            resNetBlock = new ResNetUnit();
            flat_01 = Flatten();
            linVal_1 = Linear(FlattenOutValNet, LayerValNeurons);
            linVal_2 = Linear(LayerValNeurons, OutputValValues);
            linPol_1 = Linear(FlattenOutPolNet, LayerPolNeurons);
            linPol_2 = Linear(LayerPolNeurons, OutputPolValues);

            var valModuleSeq = new List<(string, torch.nn.Module<Tensor, Tensor>)>();
            valModuleSeq.Add(("Flat", torch.nn.Flatten()));
            valModuleSeq.Add(("LinVal01", linVal_1));
            valModuleSeq.Add(("Relu01", torch.nn.ReLU()));
            valModuleSeq.Add(("Drop", torch.nn.Dropout(DropOut)));
            valModuleSeq.Add(("LinVal02", linVal_2));
            valModuleSeq.Add(("SoftMax", torch.nn.Softmax(1)));

            LinLayersValNet = torch.nn.Sequential(valModuleSeq);


            var polModuleSeq = new List<(string, torch.nn.Module<Tensor, Tensor>)>();
            polModuleSeq.Add(("Flat", torch.nn.Flatten()));
            polModuleSeq.Add(("LinPol01", linPol_1));
            polModuleSeq.Add(("Relu01", torch.nn.ReLU()));
            polModuleSeq.Add(("Drop", torch.nn.Dropout(DropOut)));
            polModuleSeq.Add(("LinPol02", linPol_2));
            polModuleSeq.Add(("SoftMax", torch.nn.Softmax(1)));
            LinLayersPolNet = torch.nn.Sequential(polModuleSeq);

            RegisterComponents();
        }
        public override (Tensor, Tensor) forward(Tensor input)
        {
            using var convStart = conv_start.forward(input);
            using var tensorOut1 = torch.nn.functional.relu(convStart);
            // Seven passes of the one shared block; each pass's output is the next pass's input.
            using var resNet01 =  resNetBlock.forward(tensorOut1);        //-- resnet1
            using var resNet02 = resNetBlock.forward(resNet01);
            using var resNet03 = resNetBlock.forward(resNet02);        //-- resnet3
            using var resNet04 = resNetBlock.forward(resNet03);        //-- resnet4
            using var resNet05 = resNetBlock.forward(resNet04);        //-- resnet5
            using var resNet06 = resNetBlock.forward(resNet05);        //-- resnet6
            using var resNet07 = resNetBlock.forward(resNet06);        //-- resnet7
            using var convEndValNet = conv_endValNet.forward(resNet07);     // vn end shape
            using var convEndPolNet = conv_endPolNet.forward(resNet07);     // pol end shape

            var valOut = LinLayersValNet.forward(convEndValNet);
            var polOut = LinLayersPolNet.forward(convEndPolNet);
            return (valOut, polOut);
        }

        /// <summary>
        /// Same residual step as in the other classes; cnnFiltersResBlock is read from this
        /// enclosing class's static field.
        /// </summary>
        private class ResNetUnit : Module<Tensor, Tensor>
        {
            private Conv2d ConvModule;
            public ResNetUnit() : base("ResNetUnit")
            {
                ConvModule = Conv2d(cnnFiltersResBlock, cnnFiltersResBlock, 3, padding: 1); // para resnet
                RegisterComponents();
            }
            public override Tensor forward(Tensor input)
            {
                using var inputX = input;
                using var convM = ConvModule.forward(input);
                using var tensorOut1 = torch.nn.functional.relu(convM);
                using var conMx = ConvModule.forward(tensorOut1);
                using var reluOut = torch.nn.functional.relu(conMx);
                var tensorOut2 = reluOut + inputX;

                return tensorOut2;
            }
        }
    }
    /// <summary>
    /// A single residual pass, with three filters in each end convolution.
    /// </summary>
    public class ComplexNet03 : Module<Tensor, (Tensor, Tensor)>
    {
        private static int BoardSize = 10;
        private static int BoardPoints = BoardSize * BoardSize;
        private static int cnnFiltersResBlock = 256; //conv = cantidad de filtros de salida

        /// <summary>
        /// Three filters give 300 inputs per head, as in the three-pass network.
        /// </summary>
        private static int convEndFiltersValNet = 3;
        private static int convEndFiltersPolNet = 3;
        private static int FlattenOutValNet = BoardPoints * convEndFiltersValNet;
        private static int FlattenOutPolNet = BoardPoints * convEndFiltersPolNet;

        private static float DropOut = 0.1f;
        private static int inputChannels = 3;

        private static int LayerValNeurons = 256;
        private static int OutputValValues = 3; //win-loss-density
        private static int LayerPolNeurons = 256;
        private static int OutputPolValues = BoardPoints;

        private readonly Module<Tensor, Tensor> LinLayersValNet;
        private readonly Module<Tensor, Tensor> LinLayersPolNet;
        private Module<Tensor, Tensor> conv_start;
        private Module<Tensor, Tensor> conv_endValNet;
        private Module<Tensor, Tensor> conv_endPolNet;
        private Module<Tensor, Tensor> resNetBlock;
        private Module<Tensor, Tensor> flat_01;
        private Module<Tensor, Tensor> linVal_1;
        private Module<Tensor, Tensor> linVal_2;
        private Module<Tensor, Tensor> linPol_1;
        private Module<Tensor, Tensor> linPol_2;
        public ComplexNet03() : base(nameof(ComplexNet03))
        {
            conv_start = Conv2d(inputChannels, cnnFiltersResBlock, 3, padding: 1); // intro
            conv_endValNet = Conv2d(cnnFiltersResBlock, convEndFiltersValNet, 1); // final value net 
            conv_endPolNet = Conv2d(cnnFiltersResBlock, convEndFiltersPolNet, 1); // final Policy net
            resNetBlock = new ResNetUnit();
            flat_01 = Flatten();
            linVal_1 = Linear(FlattenOutValNet, LayerValNeurons);
            linVal_2 = Linear(LayerValNeurons, OutputValValues);
            linPol_1 = Linear(FlattenOutPolNet, LayerPolNeurons);
            linPol_2 = Linear(LayerPolNeurons, OutputPolValues);

            var valModuleSeq = new List<(string, torch.nn.Module<Tensor, Tensor>)>();
            valModuleSeq.Add(("Flat", torch.nn.Flatten()));
            valModuleSeq.Add(("LinVal01", linVal_1));
            valModuleSeq.Add(("Relu01", torch.nn.ReLU()));
            valModuleSeq.Add(("Drop", torch.nn.Dropout(DropOut)));
            valModuleSeq.Add(("LinVal02", linVal_2));
            valModuleSeq.Add(("SoftMax", torch.nn.Softmax(1)));

            LinLayersValNet = torch.nn.Sequential(valModuleSeq);


            var polModuleSeq = new List<(string, torch.nn.Module<Tensor, Tensor>)>();
            polModuleSeq.Add(("Flat", torch.nn.Flatten()));
            polModuleSeq.Add(("LinPol01", linPol_1));
            polModuleSeq.Add(("Relu01", torch.nn.ReLU()));
            polModuleSeq.Add(("Drop", torch.nn.Dropout(DropOut)));
            polModuleSeq.Add(("LinPol02", linPol_2));
            polModuleSeq.Add(("SoftMax", torch.nn.Softmax(1)));
            LinLayersPolNet = torch.nn.Sequential(polModuleSeq);

            RegisterComponents();
        }
        public override (Tensor, Tensor) forward(Tensor input)
        {
            using var convStart = conv_start.forward(input);
            using var tensorOut1 = torch.nn.functional.relu(convStart);
            // Only one residual pass, so both heads read this tensor directly.
            using var resNet01 = resNetBlock.forward(tensorOut1);        //-- resnet1
            using var convEndValNet = conv_endValNet.forward(resNet01);     // vn end shape
            using var convEndPolNet = conv_endPolNet.forward(resNet01);     // pol end shape

            var valOut = LinLayersValNet.forward(convEndValNet);
            var polOut = LinLayersPolNet.forward(convEndPolNet);
            return (valOut, polOut);
        }

        /// <summary>
        /// Same residual step, sized from this class's static filter count.
        /// </summary>
        private class ResNetUnit : Module<Tensor, Tensor>
        {
            private Conv2d ConvModule;
            public ResNetUnit() : base("ResNetUnit")
            {
                ConvModule = Conv2d(cnnFiltersResBlock, cnnFiltersResBlock, 3, padding: 1); // para resnet
                RegisterComponents();
            }
            public override Tensor forward(Tensor input)
            {
                using var inputX = input;
                using var convM = ConvModule.forward(input);
                using var tensorOut1 = torch.nn.functional.relu(convM);
                using var conMx = ConvModule.forward(tensorOut1);
                using var reluOut = torch.nn.functional.relu(conMx);
                var tensorOut2 = reluOut + inputX;

                return tensorOut2;
            }
        }
    }
    /// <summary>
    /// Five residual passes; the value end convolution has two filters and the policy end
    /// convolution has three.
    /// </summary>
    public class ComplexNet04 : Module<Tensor, (Tensor, Tensor)>
    {
        private static int BoardSize = 10;
        private static int BoardPoints = BoardSize * BoardSize;
        private static int cnnFiltersResBlock = 256; //conv = cantidad de filtros de salida

        /// <summary>
        /// Value head input is 100 × 2 = 200 and policy head input is 100 × 3 = 300, so the two
        /// first Linear layers differ in width.
        /// </summary>
        private static int convEndFiltersValNet = 2;
        private static int convEndFiltersPolNet = 3;
        private static int FlattenOutValNet = BoardPoints * convEndFiltersValNet;
        private static int FlattenOutPolNet = BoardPoints * convEndFiltersPolNet;

        private static float DropOut = 0.1f;
        private static int inputChannels = 3;

        private static int LayerValNeurons = 256;
        private static int OutputValValues = 3; //win-loss-density
        private static int LayerPolNeurons = 256;
        private static int OutputPolValues = BoardPoints;

        private readonly Module<Tensor, Tensor> LinLayersValNet;
        private readonly Module<Tensor, Tensor> LinLayersPolNet;
        private Module<Tensor, Tensor> conv_start;
        private Module<Tensor, Tensor> conv_endValNet;
        private Module<Tensor, Tensor> conv_endPolNet;
        private Module<Tensor, Tensor> resNetBlock;
        private Module<Tensor, Tensor> flat_01;
        private Module<Tensor, Tensor> linVal_1;
        private Module<Tensor, Tensor> linVal_2;
        private Module<Tensor, Tensor> linPol_1;
        private Module<Tensor, Tensor> linPol_2;
        public ComplexNet04() : base(nameof(ComplexNet04))
        {
            conv_start = Conv2d(inputChannels, cnnFiltersResBlock, 3, padding: 1); // intro
            conv_endValNet = Conv2d(cnnFiltersResBlock, convEndFiltersValNet, 1); // final value net 
            conv_endPolNet = Conv2d(cnnFiltersResBlock, convEndFiltersPolNet, 1); // final Policy net
            resNetBlock = new ResNetUnit();
            flat_01 = Flatten();
            linVal_1 = Linear(FlattenOutValNet, LayerValNeurons);
            linVal_2 = Linear(LayerValNeurons, OutputValValues);
            linPol_1 = Linear(FlattenOutPolNet, LayerPolNeurons);
            linPol_2 = Linear(LayerPolNeurons, OutputPolValues);

            var valModuleSeq = new List<(string, torch.nn.Module<Tensor, Tensor>)>();
            valModuleSeq.Add(("Flat", torch.nn.Flatten()));
            valModuleSeq.Add(("LinVal01", linVal_1));
            valModuleSeq.Add(("Relu01", torch.nn.ReLU()));
            valModuleSeq.Add(("Drop", torch.nn.Dropout(DropOut)));
            valModuleSeq.Add(("LinVal02", linVal_2));
            valModuleSeq.Add(("SoftMax", torch.nn.Softmax(1)));

            LinLayersValNet = torch.nn.Sequential(valModuleSeq);


            var polModuleSeq = new List<(string, torch.nn.Module<Tensor, Tensor>)>();
            polModuleSeq.Add(("Flat", torch.nn.Flatten()));
            polModuleSeq.Add(("LinPol01", linPol_1));
            polModuleSeq.Add(("Relu01", torch.nn.ReLU()));
            polModuleSeq.Add(("Drop", torch.nn.Dropout(DropOut)));
            polModuleSeq.Add(("LinPol02", linPol_2));
            polModuleSeq.Add(("SoftMax", torch.nn.Softmax(1)));
            LinLayersPolNet = torch.nn.Sequential(polModuleSeq);

            RegisterComponents();
        }
        public override (Tensor, Tensor) forward(Tensor input)
        {
            using var convStart = conv_start.forward(input);
            using var tensorOut1 = torch.nn.functional.relu(convStart);
            // Five passes of the shared block before the heads split.
            using var resNet01 = resNetBlock.forward(tensorOut1);        //-- resnet1
            using var resNet02 = resNetBlock.forward(resNet01);
            using var resNet03 = resNetBlock.forward(resNet02);        //-- resnet3
            using var resNet04 = resNetBlock.forward(resNet03);        //-- resnet4
            using var resNet05 = resNetBlock.forward(resNet04);        //-- resnet5
            using var convEndValNet = conv_endValNet.forward(resNet05);     // vn end shape
            using var convEndPolNet = conv_endPolNet.forward(resNet05);     // pol end shape

            var valOut = LinLayersValNet.forward(convEndValNet);
            var polOut = LinLayersPolNet.forward(convEndPolNet);
            return (valOut, polOut);
        }

        /// <summary>
        /// Same residual step, sized from this class's static filter count.
        /// </summary>
        private class ResNetUnit : Module<Tensor, Tensor>
        {
            private Conv2d ConvModule;
            public ResNetUnit() : base("ResNetUnit")
            {
                ConvModule = Conv2d(cnnFiltersResBlock, cnnFiltersResBlock, 3, padding: 1); // para resnet
                RegisterComponents();
            }
            public override Tensor forward(Tensor input)
            {
                using var inputX = input;
                using var convM = ConvModule.forward(input);
                using var tensorOut1 = torch.nn.functional.relu(convM);
                using var conMx = ConvModule.forward(tensorOut1);
                using var reluOut = torch.nn.functional.relu(conMx);
                var tensorOut2 = reluOut + inputX;

                return tensorOut2;
            }
        }
    }
    /// <summary>
    /// Five residual passes, with three filters in each end convolution; layer sizes otherwise
    /// match the other classes.
    /// </summary>
    public class ComplexNet05 : Module<Tensor, (Tensor, Tensor)>
    {
        private static int BoardSize = 10;
        private static int BoardPoints = BoardSize * BoardSize;
        private static int cnnFiltersResBlock = 256; //conv = cantidad de filtros de salida

        private static int convEndFiltersValNet = 3;
        private static int convEndFiltersPolNet = 3;
        private static int FlattenOutValNet = BoardPoints * convEndFiltersValNet;
        private static int FlattenOutPolNet = BoardPoints * convEndFiltersPolNet;

        private static float DropOut = 0.1f;
        private static int inputChannels = 3;

        private static int LayerValNeurons = 256;
        private static int OutputValValues = 3; //win-loss-density
        private static int LayerPolNeurons = 256;
        private static int OutputPolValues = BoardPoints;

        private readonly Module<Tensor, Tensor> LinLayersValNet;
        private readonly Module<Tensor, Tensor> LinLayersPolNet;
        private Module<Tensor, Tensor> conv_start;
        private Module<Tensor, Tensor> conv_endValNet;
        private Module<Tensor, Tensor> conv_endPolNet;
        private Module<Tensor, Tensor> resNetBlock;
        private Module<Tensor, Tensor> flat_01;
        private Module<Tensor, Tensor> linVal_1;
        private Module<Tensor, Tensor> linVal_2;
        private Module<Tensor, Tensor> linPol_1;
        private Module<Tensor, Tensor> linPol_2;
        public ComplexNet05() : base(nameof(ComplexNet05))
        {
            conv_start = Conv2d(inputChannels, cnnFiltersResBlock, 3, padding: 1); // intro
            conv_endValNet = Conv2d(cnnFiltersResBlock, convEndFiltersValNet, 1); // final value net 
            conv_endPolNet = Conv2d(cnnFiltersResBlock, convEndFiltersPolNet, 1); // final Policy net
            resNetBlock = new ResNetUnit();
            flat_01 = Flatten();
            linVal_1 = Linear(FlattenOutValNet, LayerValNeurons);
            linVal_2 = Linear(LayerValNeurons, OutputValValues);
            linPol_1 = Linear(FlattenOutPolNet, LayerPolNeurons);
            linPol_2 = Linear(LayerPolNeurons, OutputPolValues);

            var valModuleSeq = new List<(string, torch.nn.Module<Tensor, Tensor>)>();
            valModuleSeq.Add(("Flat", torch.nn.Flatten()));
            valModuleSeq.Add(("LinVal01", linVal_1));
            valModuleSeq.Add(("Relu01", torch.nn.ReLU()));
            valModuleSeq.Add(("Drop", torch.nn.Dropout(DropOut)));
            valModuleSeq.Add(("LinVal02", linVal_2));
            valModuleSeq.Add(("SoftMax", torch.nn.Softmax(1)));

            LinLayersValNet = torch.nn.Sequential(valModuleSeq);


            var polModuleSeq = new List<(string, torch.nn.Module<Tensor, Tensor>)>();
            polModuleSeq.Add(("Flat", torch.nn.Flatten()));
            polModuleSeq.Add(("LinPol01", linPol_1));
            polModuleSeq.Add(("Relu01", torch.nn.ReLU()));
            polModuleSeq.Add(("Drop", torch.nn.Dropout(DropOut)));
            polModuleSeq.Add(("LinPol02", linPol_2));
            polModuleSeq.Add(("SoftMax", torch.nn.Softmax(1)));
            LinLayersPolNet = torch.nn.Sequential(polModuleSeq);

            RegisterComponents();
        }
        public override (Tensor, Tensor) forward(Tensor input)
        {
            using var convStart = conv_start.forward(input);
            using var tensorOut1 = torch.nn.functional.relu(convStart);
            // Five passes of the shared block, then both heads read the fifth pass's output.
            using var resNet01 = resNetBlock.forward(tensorOut1);        //-- resnet1
            using var resNet02 = resNetBlock.forward(resNet01);
            using var resNet03 = resNetBlock.forward(resNet02);        //-- resnet3
            using var resNet04 = resNetBlock.forward(resNet03);        //-- resnet4
            using var resNet05 = resNetBlock.forward(resNet04);        //-- resnet5
            using var convEndValNet = conv_endValNet.forward(resNet05);     // vn end shape
            using var convEndPolNet = conv_endPolNet.forward(resNet05);     // pol end shape

            var valOut = LinLayersValNet.forward(convEndValNet);
            var polOut = LinLayersPolNet.forward(convEndPolNet);
            return (valOut, polOut);
        }

        /// <summary>
        /// Same residual step, sized from this class's static filter count.
        /// </summary>
        private class ResNetUnit : Module<Tensor, Tensor>
        {
            private Conv2d ConvModule;
            public ResNetUnit() : base("ResNetUnit")
            {
                ConvModule = Conv2d(cnnFiltersResBlock, cnnFiltersResBlock, 3, padding: 1); // para resnet
                RegisterComponents();
            }
            public override Tensor forward(Tensor input)
            {
                using var inputX = input;
                using var convM = ConvModule.forward(input);
                using var tensorOut1 = torch.nn.functional.relu(convM);
                using var conMx = ConvModule.forward(tensorOut1);
                using var reluOut = torch.nn.functional.relu(conMx);
                var tensorOut2 = reluOut + inputX;

                return tensorOut2;
            }
        }
    }

    // *********  métodos del. para arma net
    public static void CreateZeroUnitedNet(string ZeroNNFileName, string savedDirFilePath, NetVersion netVersion)
    {
        // The saved file holds the newly initialized weights of the chosen version's layout.
        var NewNet = GetNetStructure(netVersion);
        // Plain string concatenation, so savedDirFilePath must already end with a directory
        // separator.
        var path = savedDirFilePath + ZeroNNFileName;
        NewNet.save(path);
    }

    /// <summary>
    /// Matches the name exactly and case-sensitively against each declared enum value. For example
    /// "Net_04" gives Net_04, while "net_04", null or an empty string fall through to the default.
    /// </summary>
    internal static NetVersion GetUnitedNetEnumFromString(string netVersion)
    {
        foreach (NetVersion netEnum in Enum.GetValues(typeof(NetVersion)))
        {
            if (netEnum.ToString() == netVersion)
                return netEnum;
        }
        // When nothing matches, returns the first declared value, which is Net_01.
        return (NetVersion)Enum.GetValues(typeof(NetVersion)).GetValue(0);
    }

    /// <summary>
    /// Copies a 2D tensor into a managed array one element at a time via item, so the cost grows
    /// with every element; each index tensor is disposed at once. The tensor must have at least
    /// two dimensions and hold values readable as float.
    /// </summary>
    internal static float[,] Create2DArrayFromTensor(Tensor Tensor2D)
    {
        // Reading size[1] throws when the tensor has fewer than two dimensions.
        long[] size = Tensor2D.shape;
        long TensorDim0 = size[0];
        long TensorDim1 = size[1];
        float[,] array2D = new float[TensorDim0, TensorDim1];
        for (int i = 0; i < TensorDim0; i++)
        {
            // Indexing by i yields a tensor for row i that is released at the end of each outer
            // iteration.
            using var row = Tensor2D[i];
            for (int j = 0; j < TensorDim1; j++)
            {
                using var element = row[j];
                // item reads the single element as float; each element costs one separate tensor
                // and native call.
                array2D[i, j] = element.item<float>();
            }
        }
        return array2D;
    }
    /// <summary>
    /// Declared order matters: GetUnitedNetEnumFromString falls back to the first member, and the
    /// switch statements above map each member to its network and encoder.
    /// </summary>
    internal enum NetVersion
    {
        Net_01,
        Net_02,
        Net_03,
        Net_04,
        Net_05,
    }
}
