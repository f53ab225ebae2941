#!/bin/sh
# Stops the broker started by start.sh (blocks until it has exited).
rabbitmqctl -q shutdown
