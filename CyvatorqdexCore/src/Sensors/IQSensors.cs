/*
 * Disposable sensor contract: accelerometer, gyroscope and magnetometer each report three double
 * components to a callback, and location reports QLocation values at a chosen accuracy. Each Start
 * returns a bool, and each Stop takes the same callback (and accuracy) shape as its Start.
 */
using Cyvator.qdex.Core.Models;
using System;

namespace Cyvator.qdex.Core.Sensors {

  public interface IQSensors: IDisposable {

    bool  StartAccelerometerUpdates( Action<double,double,double> accelerometer );
    void  StopAccelerometerUpdates( Action<double,double,double> accelerometer );

    bool  StartGyroscopeUpdates( Action<double,double,double> gyroscope );
    void  StopGyroscopeUpdates( Action<double,double,double> gyroscope );

    bool  StartMagnetometerUpdates( Action<double,double,double> magnetometer );
    void  StopMagnetometerUpdates( Action<double,double,double> magnetometer );

    bool  StartLocationUpdates( QLocationAccuracy accuracy, Action<QLocation> location );
    void  StopLocationUpdates( QLocationAccuracy accuracy, Action<QLocation> location );

  }

}
